/*
 * Shows a hover tooltip whose text comes from tooltipCallback. The text is fetched once on pointer
 * enter and shown until exit, and the tooltip is hidden whenever the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UICallbackTooltips : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public Utilities.StringReturnFunctionDelegate tooltipCallback;
    bool isHovered = false;
    public Text text;
    GameObject textGameobject;
    string tooltipText = string.Empty;

    void Awake () {
        textGameobject = text.gameObject;
    }
    void OnEnable () {
        isHovered = false;
        tooltipText = string.Empty;
        UpdateLabelDisplay();
    }

    public void OnPointerEnter(PointerEventData eventData) {
        isHovered = true;
        // tooltipCallback must be set before the pointer enters. The text is not refreshed while
        // the pointer stays over the object.
        tooltipText = tooltipCallback();
        UpdateLabelDisplay();
    }

    public void OnPointerExit(PointerEventData eventData) {
        isHovered = false;
        UpdateLabelDisplay();
    }

    void UpdateLabelDisplay () {
        if (isHovered) {
            textGameobject.SetActive(true);
            text.text = tooltipText;
        } else {
            textGameobject.SetActive(false);
        }
    }
}
