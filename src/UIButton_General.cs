/*
 * A generic button that passes itself to UIController when clicked. Its text combines a hover
 * label with a base label.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIButton_General : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    Text text;
    Button button;
    bool isHovered = false;
    public string hoverLabel = string.Empty;
    public string baseLabel = string.Empty;
    public Image image { get; private set; }

    void Awake() {
        text = GetComponentInChildren<Text>();
        button = GetComponent<Button>();
        image = GetComponent<Image>();
        // The click goes to UIController with this button itself, so the handler can tell buttons
        // apart by their fields.
        button.onClick.AddListener(OnClick);
    }

    void Start() {
        UpdateLabelDisplay();
    }

    void OnClick() {
        UIController.Instance.OnGeneralButtonPushed(this);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        isHovered = true;
        UpdateLabelDisplay();
    }

    public void OnPointerExit(PointerEventData eventData) {
        isHovered = false;
        UpdateLabelDisplay();
    }

    /// <summary>
    /// Hovered with hoverLabel "Buy" and baseLabel "10" gives "Buy 10". Otherwise, or when
    /// hoverLabel is empty, only baseLabel is shown.
    /// </summary>
    string GetLabel() {
        if (isHovered && !string.IsNullOrEmpty(hoverLabel)) {
            string s = hoverLabel;
            if (!string.IsNullOrEmpty(baseLabel)) {
                s += $" {baseLabel}";
            }
            return s;
        } 
        return baseLabel;
    }

    /// <summary>
    /// Called only on Start and on hover changes. Code that changes baseLabel or hoverLabel must
    /// call this to refresh the text.
    /// </summary>
    public void UpdateLabelDisplay () {
        if (text) {
            string s = GetLabel();
            if (string.IsNullOrEmpty(s)) {
                text.text = string.Empty;
            } else {
                text.text = s;
            }
        }
    }


}
