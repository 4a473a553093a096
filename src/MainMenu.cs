/*
 * Main menu controller that routes its buttons to the level, how-to-play and options screens, or
 * quits the application. It keeps the overall high-score display refreshed. On LoadLevel it swaps
 * the buttons for the loading group while the game scene loads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour {
    public GameObject buttonsGroup;
    public GameObject loadingGroup;

    public MainMenuHighScore overallDisplay;
    public HowToPlayScreen howToPlayScreen;
    public OptionsScreen optionsScreen;
    public LevelSelectScreen levelsScreen;

    private void Awake() {
        buttonsGroup.SetActive(true);
        loadingGroup.SetActive(false);
        // Score and star count come from the points metric in save data, and each falls back to 0
        // when that key is absent.
        overallDisplay.DisplayStars("Main Level",
            Utilities.GetValueOrDefault(
                SaveGameManager.Data.metricsScores,
                GameManager.PointsMetricName,
                0),
            Utilities.GetValueOrDefault(
                SaveGameManager.Data.metricsStars,
                GameManager.PointsMetricName,
                0)
            );
    }

    private void Update () {
        // The display is redrawn every frame so save-data changes made elsewhere, such as a reset
        // from the options screen, show at once.
        overallDisplay.DisplayStars("Main Level",
            Utilities.GetValueOrDefault(
                SaveGameManager.Data.metricsScores,
                GameManager.PointsMetricName,
                0),
            Utilities.GetValueOrDefault(
                SaveGameManager.Data.metricsStars,
                GameManager.PointsMetricName,
                0));
    }

    public void PlayPressed() {
        levelsScreen.Show();
    }

    public void HowToPlayPressed() {
        howToPlayScreen.Open();
    }

    public void OptionsPressed() {
        optionsScreen.Show();
    }

    public void ExitPressed() {
        Application.Quit();
    }

    public void LoadLevel() {
        buttonsGroup.SetActive(false);
        loadingGroup.SetActive(true);
        // Build index 1 loads asynchronously, and the loading group stays visible until the scene
        // switches.
        SceneManager.LoadSceneAsync(1);
    }
}
