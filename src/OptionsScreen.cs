/*
 * Options panel that edits a copy of OptionsData loaded from AppManager. Show copies that data
 * into the sliders and the toggle, apply writes the widget values back and saves, and cancel only
 * hides the panel, so unsaved edits are dropped and reloaded on the next Show. Reset actions go
 * through the shared ConfirmationWindow, whose callback receives whether the user confirmed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsScreen : MonoBehaviour {
    public Slider masterVolumeSlider;
    public Slider musicVolumeSlider;
    public Slider effectsVolumeSlider;
    public Toggle scanlinesToggle;

    public ConfirmationWindow confirmationWindow;

    private OptionsData currentData;

    public void Show() {
        gameObject.SetActive(true);
        // Closes any confirmation popup left open from a previous visit.
        confirmationWindow.Close();

        currentData = AppManager.Instance.LoadOptionsData();
        masterVolumeSlider.value = currentData.masterVolume;
        musicVolumeSlider.value = currentData.musicVolume;
        effectsVolumeSlider.value = currentData.effectsVolume;
        scanlinesToggle.isOn = currentData.useScanlines;
    }

    public void OnApplyAndCloseButtonPressed() {
        OnApplyAndCloseCallback(true);
    }

    /// <summary>
    /// Only a true argument saves and closes the panel; false leaves everything as it is.
    /// </summary>
    private void OnApplyAndCloseCallback(bool doApply) {
        if (doApply) {
            currentData.masterVolume = masterVolumeSlider.value;
            currentData.musicVolume = musicVolumeSlider.value;
            currentData.effectsVolume = effectsVolumeSlider.value;
            currentData.useScanlines = scanlinesToggle.isOn;

            AppManager.Instance.SaveOptionsData(currentData);

            gameObject.SetActive(false);
        }
    }

    private void Update() {
        // escape to cancel action
        if (!confirmationWindow.IsOpen() && Input.GetKeyDown(KeyCode.Escape)) {
            // The IsOpen check stops Escape from closing the panel behind an open confirmation
            // popup.
            OnCancelButtonPressed();
        }
    }

    public void OnCancelButtonPressed() {
        gameObject.SetActive(false);
    }

    public void OnResetToDefaultsPressed() {
        confirmationWindow.Popup(
            "Reset to defaults?",
            "Yes",
            "Cancel",
            OnResetToDefaultsCallback
        );
    }

    private void OnResetToDefaultsCallback(bool doReset) {
        if (doReset) {
            // Defaults are saved first, and Show then reloads the widgets from that saved data.
            AppManager.Instance.SaveOptionsData(new OptionsData());
            Show();
        }
    }

    public void OnResetSaveButtonPressed() {
        confirmationWindow.Popup(
            "Reset save-game data?",
            "Yes",
            "Cancel",
            OnResetSaveCallback
        );
    }

    private void OnResetSaveCallback(bool doReset) {
        if (doReset) {
            print("Resetting save data.");
            SaveGameManager.ResetSaveData();
        }
    }

    public void OnResetTutorialsButtonPressed() {
        confirmationWindow.Popup(
            "Reset tutorials?",
            "Yes",
            "Cancel",
            OnResetTutorialsCallback
        );
    }

    private void OnResetTutorialsCallback(bool doReset) {
        if (doReset) {
            print("Resetting tutorials.");
            // Both tutorial sets are emptied and written out in the same step.
            SaveGameManager.Data.unlockedTutorials = new HashSet<string>();
            SaveGameManager.Data.seenTutorials = new HashSet<string>();
            SaveGameManager.Save();
        }
    }
}
