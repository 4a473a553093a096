/*
 * Modal perk picker. Show freezes game time and reveals the window, each Select method applies one
 * bonus, and Close then restores normal time. Perks after the first edit the shared TileLoader
 * templates in GameManager.allTiles, so they change every tile that reads those templates
 * afterwards.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PerkSelectionWindow : MonoBehaviour {
    public GameObject mainGroup;

    public bool IsOpen { get { return mainGroup.activeSelf; } }
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one exposed.
    /// </summary>
    public static PerkSelectionWindow Instance { get; private set; }

    private void Awake() {
        Instance = this;
    }

    public void Show() {
        // A timeScale of 0 halts scaled-time updates while the choice is pending.
        Time.timeScale = 0.0f;
        mainGroup.SetActive(true);
    }

    public void Close() {
        Time.timeScale = 1.0f;
        mainGroup.SetActive(false);
    }

    public void SelectPerk1() { // start with more resources
        Player.Instance.resources[ResourceType.Plastics] += 100;
        Close();
    }
    public void SelectPerk2() { // buildings cost less
        // halving cost of magnificent, medium and tiny parks
        string[] parks = { "Magnificent Park", "Medium Park", "Tiny Park" };
        foreach (var park in parks) {
            TileLoader tileInfo = null;
            if (GameManager.Instance.allTiles.TryGetValue(park, out tileInfo)) {
                for (int i = 0; i < tileInfo.costAmounts.Length; i++) {
                    // Costs are halved and rounded up, so 5 becomes 3 and 1 stays 1.
                    tileInfo.costAmounts[i] = Mathf.CeilToInt(tileInfo.costAmounts[i] / 2.0f);
                }
            }
            else {
                // A missing park only logs a warning. The other parks still get the discount, and
                // the window still closes.
                Debug.LogWarning("Unable to set perk 2 for tile: " + park);
            }
        }
        Close();
    }
    public void SelectPerk3() { // loggers work 2x faster
        // halving logging site tick period
        TileLoader logging = null;
        if (GameManager.Instance.allTiles.TryGetValue("Logging Site", out logging)) {
            // Halving the period doubles the work rate, so 4 seconds becomes 2.
            logging.updateRate = logging.updateRate / 2.0f;
        }
        else {
            Debug.LogWarning("Unable to set perk 3");
        }
        Close();
    }
    public void SelectPerk4() { // trails cost nothing
        // setting cost of trails to 0
        TileLoader trail = null;
        if (GameManager.Instance.allTiles.TryGetValue("Trail", out trail)) {
            for (int i = 0; i < trail.costAmounts.Length; i++) {
                trail.costAmounts[i] = 0;
            }
        }
        else {
            Debug.LogWarning("Unable to set perk 4");
        }
        Close();
    }
    public void SelectPerk5() {
        foreach (TileLoader t in GameManager.Instance.allTiles.Values) {
            // Sets the waste output of every tile's conversion to zero.
            t.conversionToAmounts[(int)ResourceType.Waste] = 0;
        }
        Close();
    }
}
