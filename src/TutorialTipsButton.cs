using UnityEngine;
using UnityEngine.UI;

public class TutorialTipsButton : MonoBehaviour {
    public Color normalColor;
    public Color newTipColor;
    public Image background;
    public GameObject mainGroup;

    bool isVisible = true;
    void Update () {
        SaveGameData data = SaveGameManager.Data;
        
        // Hide if any of these are true:
        //  - window open
        //  - no currently unlocked tips (new)
        //  - no tutorials have been seen (aka Intro message not seen)
        if(TutorialWindow.Instance.IsOpen || (data.seenTutorials.Count == 0 && data.unlockedTutorials.Count == 0)) {
            // isVisible caches the state so SetActive runs only when it changes, not every frame.
            if (isVisible) {
                isVisible = false;
                mainGroup.SetActive(false);
            }
        } else {
            if (!isVisible) {
                isVisible = true;
                mainGroup.SetActive(true);
            }
            
            // If there are new tips, flash!
            if (data.unlockedTutorials.Count > 0) {
                // Blinks on a one-second cycle: the new-tip color for the first half of each
                // second, the normal color for the rest.
                if ((Time.time % 1f) < 0.5f) {
                    background.color = newTipColor;
                } else {
                    background.color = normalColor;
                }
            } else {
                background.color = normalColor;
            }
        }
    }
}
