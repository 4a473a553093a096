/*
 * One row of the mini info panel. It shows either a resource's fill level or a converter's
 * efficiency as a horizontally scaled bar, with an icon, a name and text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileInfoPanel_Mini_ResourceInfo : MonoBehaviour {
    public Image resourceImage;
    public Text resourceName;
    public RectTransform progressBar;
    private Image progressBarImage;
    public Text resourceAmount;

    public GameObject Go { get; private set; }

    private void Awake() {
        Go = gameObject;
        // Go and the bar image are cached here, so Awake must run before either Show method.
        progressBarImage = progressBar.GetComponent<Image>();
    }
    
    public void ShowResource(ResourceType type, int held, int limit) {
        int typeNum = (int)type;

        resourceImage.sprite = UIController.Instance.GetResourceSprite(typeNum);
        resourceName.text = DataController.Instance.rules.resources[type].name;

        // The bar's x scale is the fill fraction: 3 of 12 held gives 0.25 and the text "3/12".
        float percentage = (float)held / (float)limit;
        Vector3 scale = progressBar.localScale;
        scale.x = percentage;
        progressBar.localScale = scale;
        progressBarImage.color = GameManager.Instance.resourceColors[typeNum];

        resourceAmount.text = held + "/" + limit;

        Go.SetActive(true);
    }

    public void ShowEfficiency(float percentage) {
        resourceImage.sprite = UIController.Instance.efficiencySprite;
        resourceName.text = "Efficiency";

        Vector3 scale = progressBar.localScale;
        scale.x = percentage;
        progressBar.localScale = scale;
        Color c = UIController.Instance.GetEfficiencyColor(percentage);
        // Alpha is forced to 1 so the bar stays opaque whatever alpha the efficiency color has.
        c.a = 1.0f;
        progressBarImage.color = c;

        // Shown as a whole-number percent, so 0.756 gives "76%".
        resourceAmount.text = string.Format("{0:n0}", percentage * 100.0f) + "%";

        Go.SetActive(true);
    }

    public void Hide() {
        Go.SetActive(false);
    }
}
