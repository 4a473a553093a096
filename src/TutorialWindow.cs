/*
 * Runs the tutorial browser. Awake makes one button per tutorial known to TutorialsManager,
 * ShowWindow opens on the first newly unlocked tutorial, and ShowTutorial fills in the title, the
 * body and a picture or video for the chosen one. Viewing a tutorial moves its id from the save
 * data's unlocked list to its seen list and saves. UpdateButtons reads those two lists to enable
 * buttons and mark new ones. currentTutorial is shared between these steps and cleared by Close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class TutorialWindow : MonoBehaviour {
    public static TutorialWindow Instance { get; private set; }
    public bool IsOpen => mainGroup.activeSelf;

    public GameObject mainGroup;
    public Transform buttonsGroupT;
    public GameObject tutorialGroup;
    public Text titleText;
    public Text bodyText;
    public RawImage videoImage;
    public VideoPlayer player;
    public UIButton_Tutorial buttonPrefab;
    public Sprite missingSprite;

    /// <summary>
    /// Ids must be unique, because ToDictionary throws on a repeated key.
    /// </summary>
    public TutorialViewData[] viewData;
    Dictionary<string, TutorialViewData> viewDataDict;
    List<UIButton_Tutorial> buttons = new List<UIButton_Tutorial>();
    string currentTutorial;

    void Awake() {
        Instance = this;

        // Create buttons for the tutorials
        viewDataDict = viewData.ToDictionary(d => d.id);
        viewData = null;    // Don't need this anymore
        // Buttons come from every tutorial in TutorialsManager, not from viewData. A tutorial
        // without view data or without a thumbnail gets missingSprite.
        foreach (KeyValuePair<string, TutorialData> kv in TutorialsManager.Instance.tutorials) {
            UIButton_Tutorial button = Instantiate(buttonPrefab, buttonsGroupT);
            button.tutorialId = kv.Key;
            button.hoverLabel = kv.Value.title;
            button.OnClicked = ShowTutorial;
            TutorialViewData d;
            Sprite sprite = missingSprite;
            if (viewDataDict.TryGetValue(kv.Key, out d)) {
                if (d.thumbnail) {
                    sprite = d.thumbnail;
                }
            }
            button.buttonImage.sprite = sprite;
            buttons.Add(button);
        }

        // Keeps the window hidden until ShowWindow is called.
        Close();
    }

    void UpdateButtons (string selectedId = null) {
        SaveGameData data = SaveGameManager.Data;
        foreach (UIButton_Tutorial button in buttons) {
            string id = button.tutorialId;
            // Unlocked is checked first, so an id in both lists counts as new. An id in neither
            // list gets a disabled button.
            if (data.unlockedTutorials.Contains(id)) {
                button.SetEnabled();
                button.isNew = true;
            } else if (data.seenTutorials.Contains(id)) {
                button.SetEnabled();
                button.isNew = false;
            } else {
                button.SetDisabled();
            }

            // A null or empty selectedId leaves every button unselected.
            if (!string.IsNullOrEmpty(selectedId)) {
                if (selectedId == id) {
                    button.isSelected = true;
                } else {
                    button.isSelected = false;
                }
            } else {
                button.isSelected = false;
            }
        }
    }

    public void RefreshWindow () {
        // Refresh the tutorial screen (with current tutorial)
        UpdateButtons(currentTutorial);
    }

    public void ShowWindow() {
        // Show the tutorial screen
        mainGroup.SetActive(true);

        // Clear the screen out
        tutorialGroup.SetActive(false);
        UpdateButtons();

        // Figure out what tutorial to show
        string autoselectId = null;
        SaveGameData data = SaveGameManager.Data;
        // Picks the first unlocked id. With none, ShowTutorial(null) leaves the content area
        // empty.
        if (data.unlockedTutorials.Count > 0) {
            autoselectId = data.unlockedTutorials.First();
        }

        // Show something to start if possible
        ShowTutorial(autoselectId);
    }

    void ShowTutorial (string id) {
        // Don't do the action if it's the same tutorial
        if (!string.IsNullOrEmpty(currentTutorial) && currentTutorial == id) {
            return;
        }
        currentTutorial = id;

        // Stops a WaitForVideoStart left over from the previous tutorial, so it can't put that
        // video's texture over this one.
        StopAllCoroutines();

        if ((string.IsNullOrEmpty(id))) {
            tutorialGroup.SetActive(false);
        } else {
            tutorialGroup.SetActive(true);

            TutorialData t = TutorialsManager.Instance.GetTutorial(id);
            if (t != null) {
                // Update save data
                SaveGameData data = SaveGameManager.Data;
                // Moving the id to seen is what ends its new-tutorial blinking once UpdateButtons
                // runs at the end.
                if (data.unlockedTutorials.Contains(id)) {
                    data.unlockedTutorials.Remove(id);
                }
                data.seenTutorials.Add(id);
                SaveGameManager.Save();

                titleText.text = t.title;
                bodyText.text = t.text;
                
                player.Stop();
                Texture defaultImage = missingSprite.texture;
                TutorialViewData viewData;
                if (viewDataDict.TryGetValue(id, out viewData)) {
                    // With a video, the image is cleared and hidden until the player reports that
                    // it is playing. Without one, the missing sprite's texture is shown even if a
                    // thumbnail exists.
                    if (viewData.video != null) {
                        player.clip = viewData.video;
                        player.Play();
                        StartCoroutine(WaitForVideoStart());
                        videoImage.texture = null;
                        videoImage.color = Color.clear;

                        defaultImage = null;
                    }
                }

                // Video can't be prepped in advance, so show image if no video
                if (defaultImage != null) {
                    videoImage.texture = defaultImage;
                    videoImage.color = Color.white;
                }
            } else {
                titleText.text = "Missing Tutorial!";
                bodyText.text = "MISSING";
                videoImage.texture = missingSprite.texture;
            }
        }

        UpdateButtons(id);
    }

    /// <summary>
    /// Polls once per frame and assigns the player's texture only after playback has started.
    /// </summary>
    IEnumerator WaitForVideoStart() {
        // Wait until video is actually playing
        while (!player.isPlaying) {
            yield return null;
        }
        videoImage.texture = player.texture;
        videoImage.color = Color.white;
    }

    public void Close () {
        // Close the window
        mainGroup.SetActive(false);
        currentTutorial = null;
    }

    [Serializable]
    public class TutorialViewData {
        public string id;
        public Sprite thumbnail;
        public VideoClip video;
    }
}
