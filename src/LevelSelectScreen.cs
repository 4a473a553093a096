/*
 * Panel that hides on Escape or the back button. When a level button reports an id, it makes that
 * level current, hides, and asks MainMenu to load the game scene.
 */
using UnityEngine;

public class LevelSelectScreen : MonoBehaviour {
    public MainMenu mainMenu;

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Hide();
        }
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    private void Hide() {
        gameObject.SetActive(false);
    }

    public void OnBackButtonPressed() {
        Hide();
    }

    public void OnLevelButtonPressed(string levelId) {
        LevelManager.LevelData lvl = LevelManager.Instance.GetLevel(levelId);
        // An unknown id only logs a warning and leaves the screen open.
        if (lvl == null) {
            Debug.LogWarning("Unable to find data for level with id: " + levelId);
            return;
        }
        LevelManager.Instance.SetCurrentLevel(lvl);
        Hide();
        mainMenu.LoadLevel();
    }
}
