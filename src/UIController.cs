/*
 * Defines collections keyed by resource type, plus the main in-game HUD controller. The comparer
 * structs compare and hash an enum by its integer value; ResourceDictionary always uses such a
 * comparer unless given another; EnumeratedResourcesArray holds one int for each ResourceType name
 * except the last. UIController is a singleton: Start reads the level's time limit, hides the
 * hover panels and maps the visible resource overlay buttons. Each Update then refreshes the cheat
 * label and score, counts down the timer and ends the game at zero, refreshes the environment and
 * population totals about once per second, and colours the speed buttons. Modal screens are
 * coordinated through GameInput.GuiActive and Time.timeScale.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Equality and hash both come from the enum's underlying integer, so distinct values hash to
/// distinct codes.
/// </summary>
public struct ResourceTypeComparer : IEqualityComparer<ResourceType> {
    public bool Equals(ResourceType x, ResourceType y) {
        return x == y;
    }

    public int GetHashCode(ResourceType obj) {
        return (int)obj;
    }
}

/// <summary>
/// Serialize-able version of Dictionary<ResourceType, int>
/// </summary>
[Serializable]
public class ResourceDictionary : Dictionary<ResourceType, int> {
    /// <summary>
    /// Every constructor that takes no comparer supplies ResourceTypeComparer.
    /// </summary>
    public ResourceDictionary ()
        : this(0, new ResourceTypeComparer ()) {
    }

    public ResourceDictionary (int capacity)
        : this(capacity, new ResourceTypeComparer ()) {
    }

    public ResourceDictionary (IEqualityComparer<ResourceType> comparer)
        : this(0, comparer) {
    }

    public ResourceDictionary (int capacity, IEqualityComparer<ResourceType> comparer) :
    base(capacity, comparer) {
    }

    public ResourceDictionary (IDictionary<ResourceType, int> dictionary)
        : this(dictionary, new ResourceTypeComparer ()) {
    }

    /// <summary>
    /// Copies all entries of the given dictionary into the new one.
    /// </summary>
    public ResourceDictionary (IDictionary<ResourceType, int> dictionary, IEqualityComparer<ResourceType> comparer) :
    base(dictionary, comparer) {
    }
}

/// <summary>
/// Same value-based comparison as ResourceTypeComparer, for Direction keys.
/// </summary>
public struct DirectionComparer : IEqualityComparer<Direction> {
    public bool Equals(Direction x, Direction y) {
        return x == y;
    }

    public int GetHashCode(Direction obj) {
        return (int)obj;
    }
}

/// <summary>
/// Serialize-able version of int[]
/// </summary>
[Serializable]
public class EnumeratedResourcesArray : System.Collections.IEnumerable {
    /// <summary>
    /// These are precomputed during startup, 
    /// since Enum.GetNames is slow and allocates memory (which will then be garbage collected).
    /// </summary>
    public static readonly string[] enumNames;

    [SerializeField]
    private int[] _data;

    /// <summary>
    /// Runs once before first use and copies every enum name except the last, so the array is one
    /// shorter than the name list. For example, eight names give seven slots.
    /// </summary>
    static EnumeratedResourcesArray () {
        string[] names = Enum.GetNames (typeof(ResourceType));
        enumNames = new string[names.Length - 1];
        for (int i = 0; i < enumNames.Length; i++) {
            enumNames [i] = names [i];
        }
    }

    public EnumeratedResourcesArray () {
        // One zeroed slot per entry of enumNames.
        _data = new int[enumNames.Length];
    }

    /// <summary>
    /// Passes straight through to the backing array, so an out-of-range index throws
    /// IndexOutOfRangeException.
    /// </summary>
    public int this [int index] {
        get {
            return _data [index];
        }
        set {
            _data [index] = value;
        }
    }

    public int Length {
        get {
            return _data.Length;
        }
    }

    public System.Collections.IEnumerator GetEnumerator () {
        return _data.GetEnumerator ();
    }
}

public class UIController : MonoBehaviour {

    public static UIController Instance { get; private set; }

    public Sprite[] resourceSprites;
    public Sprite invalidResourceSprite;
    public Sprite efficiencySprite;

    public Camera uiCamera;

    public Text gameTimer;
    public Text scoreText;

    public GameObject infoScreen;

    public Transform lookWhereImLooking;

    public GameObject quitScreen;
    public GameOverScreen gameOverScreen;

    public GameObject cheatText;

    public Text goalText;

    public bool menuOpen;

    public TileOverlaySelectionButton[] overlayButtons;
    /// <summary>
    /// Filled in Start with only the resource-mode buttons whose resource is not hidden;
    /// GetResourceButton reads it.
    /// </summary>
    private Dictionary<ResourceType, TileOverlaySelectionButton> overlayButtonsByResource = new Dictionary<ResourceType, TileOverlaySelectionButton> (new ResourceTypeComparer ());
    public RectTransform overlayButtonHighlight;

    public Color ambianceBaseColor;
    public Color ambianceHighColor;
    public Color ambianceLowColor;
    public Color pollutionColor;
    public List<Color> resourceButtonColors = new List<Color>();
    public Color efficiencyVeryLowColor;
    public Color efficiencyLowColor;
    public Color efficiencyMediumColor;
    public Color efficiencyHighColor;

    /// <summary>
    /// A single block created in Awake and reused by every highlight coroutine.
    /// </summary>
    MaterialPropertyBlock propBlock;

    public enum TileOverlayMode {
        Off,
        CurrentEfficiency,
        Resource,
        Ambiance,
        Pollution
    }

    public TileOverlayMode OverlayMode {
        get;
        private set;
    }

    public ResourceType OverlayResourceType {
        get;
        private set;
    }

    float lastMetricsUpdateTime;

    public UIButton_General pauseButton;
    public UIButton_General metricButton_Environment;
    public UIButton_General metricButton_Population;
    /// <summary>
    /// int.MaxValue means no minute boundary has been recorded yet; the first boundary is stored
    /// without showing a message.
    /// </summary>
    int lastMessageMinute = int.MaxValue;

    public Color timeButtonSelectedColor;
    public Color timeButtonDarkColor;
    public UIButton_General[] timeButtons;

    /// <summary>
    /// Excluded from Unity serialization; UpdateMetrics overwrites both with the latest totals.
    /// </summary>
    [NonSerialized]
    public int lastPopulation;
    [NonSerialized]
    public int lastEnvironment;

    void Awake () {
        // A second instance is deactivated at once, because Destroy only takes effect at the end
        // of the frame, and it is then destroyed.
        if (Instance && Instance != this) {
            gameObject.SetActive (false);
            Destroy (gameObject);
            return;
        }

        Instance = this;
        propBlock = new MaterialPropertyBlock ();
        OverlayMode = TileOverlayMode.Off;
    }

    public void Start () {
        timer = LevelManager.Instance.GetCurrentLevel().timeLimit;
        if (timer <= 0) {
            // Without a time limit, float.MinValue makes the countdown check in Update always
            // fail, so the timer never runs.
            timer = float.MinValue;
            gameTimer.gameObject.SetActive (false);
        }

        UpdateMetrics ();

        toBuyPanel.Hide ();
        infoPanelMini.Hide ();

        Dictionary<ResourceType, RulesLoader.Resource> resources = DataController.Instance.rules.resources;

        // Resource buttons whose rule is marked hide are deactivated and left out of the lookup. A
        // resource missing from the rules makes the indexer throw KeyNotFoundException.
        for (int i = 0; i < overlayButtons.Length; i++) {
            var button = overlayButtons [i];
            if (button.mode == TileOverlayMode.Resource) {
                if (resources [button.resourceType].hide) {
                    button.gameObject.SetActive (false);
                } else {
                    overlayButtonsByResource [button.resourceType] = button;
                }
            }
        }
    }

    public bool IsFreeTile (TileLoader tileInfo) {
        // True when no cost entry is positive, including an empty cost array.
        bool isFreeTile = true;
        for (int i = 0; i < tileInfo.costAmounts.Length; i++) {
            if (tileInfo.costAmounts [i] > 0) {
                isFreeTile = false;
            }
        }
        return isFreeTile;
    }

    public bool IsGeneratorTile (TileLoader tileInfo) {
        // True when any generate entry is positive; an empty array gives false.
        bool isGeneratorTile = false;
        for (int i = 0; i < tileInfo.generateAmounts.Length; i++) {
            if (tileInfo.generateAmounts [i] > 0) {
                isGeneratorTile = true;
            }
        }
        return isGeneratorTile;
    }

    public void TemporaryHighlight (Tile tileInfo) {
        // Each call starts its own one-frame coroutine; Player calls this every frame a tile is
        // hovered, so the glow lasts only while hovering continues.
        StartCoroutine (MouseOverGlow (tileInfo));
    }

    IEnumerator MouseOverGlow (Tile tileInfo) {
        tileInfo.ShowHighlightPlane ();

        // Sets _Highlight through a per-renderer property block on every child MeshRenderer,
        // leaving the shared materials unchanged.
        propBlock.SetFloat ("_Highlight", 1f);
        var renderers = tileInfo.GetComponentsInChildren<MeshRenderer>();
        foreach (var renderer in renderers) {
            renderer.SetPropertyBlock (propBlock);
        }

        // Clears the highlight after the frame has rendered.
        yield return new WaitForEndOfFrame ();

        // If the tile was destroyed during the frame, the coroutine stops without resetting
        // anything.
        if (!tileInfo) {
            yield break;
        }

        propBlock.SetFloat ("_Highlight", 0f);
        foreach (var renderer in renderers) {
            renderer.SetPropertyBlock (propBlock);
        }

        tileInfo.HideHighlightPlane ();
    }

    float timer;
    int minutes;
    int seconds;

    void Update () {

        if (AppManager.CheatsEnabled) {
            if (!cheatText.activeSelf) {
                cheatText.SetActive (true);
            }
        } else {
            if (cheatText.activeSelf) {
                cheatText.SetActive (false);
            }
        }

        LevelManager.LevelData levelData = LevelManager.Instance.GetCurrentLevel ();

        if (levelData.showScore) {
			// N0 formats the score with group separators and no decimals.
			scoreText.text = "Score: " + Player.Instance.resources [ResourceType.Score].ToString ("N0");
		} else {
			scoreText.text = string.Empty;
		}

        if (timer > float.MinValue) {
            // Example: 125.7 s gives minutes 2 and seconds 5, shown as "2:05". Under a minute,
            // 42.37 s shows "42.37", the label alternates yellow on odd seconds and white on even
            // ones, and the tick-tock loop starts.
            minutes = (int)timer / 60;
            seconds = (int)timer % 60;
            string timeString = string.Empty;
            if (minutes > 0) {
                timeString = minutes.ToString () + ":";
                if (seconds < 10) {
                    timeString = timeString + "0";
                }
                timeString = timeString + seconds.ToString ();
            } else {
                int hundrethsSeconds = (int)((timer - (int)timer) * 100);
                timeString = seconds + "." + hundrethsSeconds.ToString ("00");

                if (seconds % 2 == 1) {
                    gameTimer.color = Color.yellow;
                } else {
                    gameTimer.color = Color.white;
                }

                if (!tickTockAudio.isPlaying) {
                    tickTockAudio.Play ();
                }
            }
            gameTimer.text = "Time Left: " + timeString;
            timer -= Time.deltaTime;

            // Announces each whole minute once as the count falls. For example, a start at 5:00
            // only stores 5, and reaching 4:00 shows "Time remaining: 4:00".
            if (seconds == 0 && minutes > 0 && minutes < lastMessageMinute) {
                if (lastMessageMinute != int.MaxValue) {
                    UIMessageManager.Instance.ShowMessage ("Time remaining: " + timeString);
                }
                lastMessageMinute = minutes;
            }

            // This holds for every frame within that second, so the unlock call repeats.
            if (minutes == 10 && seconds == 0) {
                TutorialsManager.Instance.UnlockTutorial ("halfway_point");
            }

            if (timer <= 0) {
                GameManager.Instance.EndGame ();
                // Returning skips the metrics and button updates for this frame.
                return;
            }
        }

        // Limits the board scan to about once per second of game time.
        if (Time.time - lastMetricsUpdateTime >= 1f) {
            UpdateMetrics ();
        }

        //Color time buttons
        int selectedTimeButton = 0;
        if (Time.timeScale > 1) {
            // Example: a time scale of 4 gives log2(4) = 2, so button 2 is lit. Scales of 1 or
            // less keep button 0, and the result is clamped to the last button. This mirrors the
            // 2^index speed in OnGeneralButtonPushed.
            selectedTimeButton = Mathf.RoundToInt (Mathf.Log (Time.timeScale, 2));
            if (selectedTimeButton >= timeButtons.Length) {
                selectedTimeButton = timeButtons.Length - 1;
            }
        }
        for (int i = 0; i < timeButtons.Length; i++) {
            if (i == selectedTimeButton) {
                timeButtons [i].image.color = timeButtonSelectedColor;
            } else {
                timeButtons [i].image.color = timeButtonDarkColor;
            }
        }
    }

    void UpdateMetrics () {

        lastMetricsUpdateTime = Time.time;

        int environmentTotal = 0;
        int populationTotal = 0;

        var board = GameManager.Instance.board;
        for (int i = 0; i < board.GetLength (0); i++) {
            for (int j = 0; j < board.GetLength (1); j++) {
                var tile = board [i, j];
                if (!tile) {
                    continue;
                }
                var heldResources = tile.held;

                // Empty board cells are skipped; environment counts ambiance minus pollution
                // summed over the board.
                environmentTotal += tile.HeldAmbiance - tile.HeldPollution;
                populationTotal += heldResources [ResourceType.Occupants];
            }
        }

        metricButton_Environment.baseLabel = environmentTotal.ToString ();
        metricButton_Environment.UpdateLabelDisplay ();

        metricButton_Population.baseLabel = populationTotal.ToString ();
        metricButton_Population.UpdateLabelDisplay ();

        // Cached for other scripts, and refreshed once more at game over.
        lastPopulation = populationTotal;
        lastEnvironment = environmentTotal;
    }

    public void OpenInfoScreen () {
        // Refuses to open while another GUI window is active.
        if (GameInput.Instance.GuiActive) {
            return;
        }
        GameInput.Instance.GuiActive = true;
        infoScreen.SetActive (true);
    }

    public void CloseInfoScreen () {
        GameInput.Instance.GuiActive = false;
        infoScreen.SetActive (false);
    }

    public void OpenQuitScreen () {
        // Works as a back button: an open quit screen closes first; the perk and video windows
        // block it; the tutorial, tile info and shop close in that order. Only when none of these
        // is open does the quit screen open and pause the game.
        if (quitScreen.activeSelf) {
            CloseQuitScreen (false);
        } else if (GameInput.Instance.GuiActive) {
            return;
        } else if (PerkSelectionWindow.Instance.IsOpen) {
            return;
        } else if (InLevelVideoScreen.Instance.IsOpen) {
            return;
        } else if (TutorialWindow.Instance.IsOpen) {
            TutorialWindow.Instance.Close ();
        } else if (TileInfoScreen.Instance.IsOpen) {
            TileInfoScreen.Instance.Hide ();
        } else if (TileShopUI.Instance.IsCategorySelected) {
            TileShopUI.Instance.Close ();
        } else {
            GameInput.Instance.GuiActive = true;
            quitScreen.SetActive (true);

            Time.timeScale = 0f;
        }
    }

    public void CloseQuitScreen (bool doQuit) {

        // Resets the speed to 1x in both branches, which drops any faster speed chosen earlier.
        Time.timeScale = 1f;

        if (doQuit) {
            //Go to main menu.
            SceneManager.LoadScene (0);
        } else {
            GameInput.Instance.GuiActive = false;
            quitScreen.SetActive (false);
        }	
    }

    public void OnTileOverlayButtonPushed (TileOverlayMode mode, ResourceType type) {

        // Tutorials unlock before the toggle below, so a press that turns the overlay off still
        // unlocks them.
        if (mode == TileOverlayMode.CurrentEfficiency) {
            TutorialsManager.Instance.UnlockTutorial ("about_efficiency");
        } else if (mode != TileOverlayMode.Off) {
            TutorialsManager.Instance.UnlockTutorial ("about_graphs");
        }


        //Toggle the mode if it's the same as last time, and if it's a Resource, they type is the same as last time.
        if (OverlayMode == mode) {
            // Example: with the Wood resource overlay active, pressing Wood again turns it off,
            // while pressing Stone switches to Stone. Other modes turn off when pressed twice.
            if (mode != TileOverlayMode.Resource || OverlayResourceType == type) {
                mode = TileOverlayMode.Off;
            }
        }

        OverlayMode = mode;
        // The type is stored even for non-resource modes.
        OverlayResourceType = type;
        if (mode == TileOverlayMode.Off) {
            //reset
            overlayButtonHighlight.gameObject.SetActive (false);
            AudioManager.PlayEffectClip ("resource_view_deselect");
        } else {
            AudioManager.PlayEffectClip ("resource_view_select");
            // The highlight moves to the first button whose mode and type both match; if none
            // match, it keeps its previous state.
            for (int i = 0; i < overlayButtons.Length; i++) {
                var button = overlayButtons [i];
                if (button.mode == mode && button.resourceType == type) {
                    overlayButtonHighlight.gameObject.SetActive (true);
                    overlayButtonHighlight.position = button.transform.position;
                    break;
                }
            }
        }
    }

    public void OnGeneralButtonPushed (UIButton_General b) {
        AudioManager.PlayEffectClip ("click");

        if (b == pauseButton) {
            OpenQuitScreen ();
        } else if (b == metricButton_Environment) {
            TutorialsManager.Instance.UnlockTutorial ("about_environment");
        } else if (b == metricButton_Population) {
        } else {
            //is it a time button?
            int index = Array.IndexOf (timeButtons, b);
            if (index >= 0) {
                // Button i sets the speed to 2^i: index 0 gives 1x, 1 gives 2x and 2 gives 4x.
                GameInput.Instance.SetTimeScale (Mathf.Pow (2, index));
            } else {
                Debug.Log ("UIController::OnGeneralButtonPushed - Unknown button: " + b);
            }
        }

    }

    public TileInfoPanel_Mini infoPanelMini;
    public ToBuyPanel toBuyPanel;

    public AudioSource tickTockAudio;

    public void GameOver () {
        // Does nothing once GameManager already reports the game as over.
        if (GameManager.Instance.IsGameOver) {
            return;
        }

        // A final refresh so lastPopulation and lastEnvironment match the end state.
        UpdateMetrics ();

        if (LevelManager.Instance.GetCurrentLevel().isChallengeLevel) {
            AlertBox.Instance.Show ("Success", "You have completed the challenge!", "Continue", OnChallengeEndAlertClose);
        } else {
            gameOverScreen.Show (Player.Instance.resources[ResourceType.Score]);
        }

        tickTockAudio.Stop ();

        // At time scale zero, Time.deltaTime is zero, so the countdown freezes and Player stops
        // reading input.
        Time.timeScale = 0f;
    }

    void OnChallengeEndAlertClose () {
        SceneManager.LoadScene (0);
    }

    /// <summary>
    /// Returns sprite for a ResourceType.
    /// </summary>
    public Sprite GetResourceSprite (int resourceIndex) {
        // Any index outside the sprite array logs a warning and returns the fallback sprite.
        if (resourceIndex >= 0 && resourceIndex < resourceSprites.Length) {
            return resourceSprites [resourceIndex];
        }
        Debug.LogWarning ("UIController::GetResourceSprite() - Invalid resource index: " + resourceIndex);
        return invalidResourceSprite;
    }

    public Color GetEfficiencyColor (float efficicency) {
        // Thresholds are exclusive: 0.9 gives high, 0.8 gives medium, 0.4 gives low, and 0 or
        // below gives very low.
        if (efficicency > .8f) {
            return efficiencyHighColor;
        } else if (efficicency > .4f) {
            return efficiencyMediumColor;
        } else if (efficicency > 0f) {
            return efficiencyLowColor;
        } else {
            return efficiencyVeryLowColor;
        }
    }

    public TileOverlaySelectionButton GetResourceButton (ResourceType type) {
        TileOverlaySelectionButton button = null;
        // Returns null for hidden resources and for resources that have no overlay button.
        if (overlayButtonsByResource.TryGetValue (type, out button)) {
            return button;
        }
        return null;
    }

    public PopupFloatingText floatingTextPrefab;

    public void PopupFloatingResourceText (ResourceType type, string popupText) {
        var button = GetResourceButton (type);
        if (button) {
            // Spawned as a child of the resource button so the text appears at the button; no text
            // appears when there is no button.
            var instanceObject = GameObject.Instantiate (floatingTextPrefab, button.transform);
            instanceObject.Setup (popupText);
        }
    }

    public void SetGoalText (string text) {
        // A null or empty goal hides the label entirely.
        if (string.IsNullOrEmpty (text)) {
            goalText.gameObject.SetActive (false);
        } else {
            goalText.gameObject.SetActive (true);
            goalText.text = text;
        }
    }

    public Canvas mainUiCanvas;
    public Canvas mouseCanvas;

    /// <summary>
    /// Shows or hides the main HUD and mouse canvases together.
    /// </summary>
    public void ToggleUi (bool show) {
        mainUiCanvas.enabled = show;
        mouseCanvas.enabled = show;
    }

}
