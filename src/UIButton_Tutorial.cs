/*
 * A tutorial list button. A click passes its tutorialId to the OnClicked delegate. The hover label
 * appears only while the button is interactable. Each frame the highlight shows the selection or
 * blinks for a new tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIButton_Tutorial : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    Text text;
    Button button;
    bool isHovered = false;

    /// <summary>
    /// When this is null, clicks do nothing.
    /// </summary>
    public Utilities.StringFunctionDelegate OnClicked;
    public Image highlightImage, buttonImage;
    public Color selectedColor = Color.green, newTutorialColor = Color.red;
    public string hoverLabel { get; set; }
    public string tutorialId { get; set; }
    /// <summary>
    /// isSelected and isNew are set from outside and are only read in Update.
    /// </summary>
    public bool isSelected { get; set; } = false;
    public bool isNew { get; set; } = false;

    private Color clearColor = Color.clear;

    void Awake() {
        text = GetComponentInChildren<Text>();
        button = GetComponent<Button>();
        highlightImage.color = clearColor;
        button.onClick.AddListener(OnClick);
    }

    void Start() {
        UpdateLabelDisplay();
    }

    void OnClick() {
        if (OnClicked != null) {
            OnClicked(tutorialId);
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        isHovered = true;
        UpdateLabelDisplay();
    }

    public void OnPointerExit(PointerEventData eventData) {
        isHovered = false;
        UpdateLabelDisplay();
    }

    string GetLabel() {
        if (isHovered && !string.IsNullOrEmpty(hoverLabel)) {
            return hoverLabel;
        }
        return string.Empty;
    }

    public void UpdateLabelDisplay() {
        if (text) {
            string s = GetLabel();
            // Disabled buttons never show their label, even when hovered.
            if (string.IsNullOrEmpty(s) || !button.interactable) {
                text.text = string.Empty;
            } else {
                text.text = s;
            }
        }
    }

    public void SetEnabled() {
        button.interactable = true;
    }

    public void SetDisabled() {
        button.interactable = false;
        // Clears the highlight at once; Update also keeps it clear while the button is disabled.
        highlightImage.color = clearColor;
    }

    /// <summary>
    /// Selected wins over new. A new, unselected button is lit for the first half of every second:
    /// at time 3.2 it is lit, at 3.7 it is clear.
    /// </summary>
    void Update() {
        highlightImage.color = clearColor;
        if (button.interactable) {
            if (isSelected) {
                highlightImage.color = selectedColor;
            } else if (isNew && (Time.time % 1.0f) < 0.5f) {
                highlightImage.color = newTutorialColor;
            }
        }
    }
}
