/*
 * A level-select entry that shows a level's display name and turns green when save data lists the
 * level as completed. On click it plays a sound and passes its levelId to the enclosing
 * LevelSelectScreen. Awake finds the parent screen and the UI components, Start fills the label
 * from LevelManager, and Update re-checks completion every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelSelectButton : Selectable, IPointerClickHandler {
    public string levelId;
    private LevelSelectScreen parent;

    private Text text;
    private Image background;
    private Color baseColor;

    protected override void Awake() {
        base.Awake();
        // The isPlaying guard keeps these lookups out of edit mode. If no parent screen is found,
        // the button destroys itself and returns before the other lookups run.
        if (Application.isPlaying) {
            parent = GetComponentInParent<LevelSelectScreen>();
            if (!parent) {
                Debug.LogError("Unable to find parent LevelSelectScreen!");
                Destroy(this.gameObject);
                return;
            }
            text = GetComponentInChildren<Text>();
            background = GetComponent<Image>();
            // The starting color is kept so Update can restore it when the level is no longer
            // completed, for example after a save reset.
            baseColor = background.color;
        }
    }

    protected override void Start() {
        base.Start();
        if (Application.isPlaying) {
            LevelManager.LevelData lvl = LevelManager.Instance.GetLevel(levelId);
            if (lvl == null) {
                Debug.LogError("Unable to find level with id: " + levelId);
                Destroy(this.gameObject);
                return;
            }
            text.text = lvl.displayName;
            if (SaveGameManager.Data.completedLevels.Contains(levelId)) {
                background.color = Color.green;
            }
        }
    }

    private void Update() {
        if (Application.isPlaying) {
            if (SaveGameManager.Data.completedLevels.Contains(levelId)) {
                background.color = Color.green;
            }
            else {
                background.color = baseColor;
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        AudioManager.PlayEffectClip("click", true);
        parent.OnLevelButtonPressed(levelId);
    }
}
