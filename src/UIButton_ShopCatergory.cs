/*
 * A shop category button. Clicks go to TileShopUI, which opens this category or closes it if it is
 * already open. The label shows the category name only while hovered and while no category is
 * open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIButton_ShopCatergory : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    Text text;
    Button button;
    bool isHovered = false;
    public string shopCategory = string.Empty;

    void Awake() {
        text = GetComponentInChildren<Text>();
        button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    void Start() {
        UpdateLabelDisplay();
    }

    void OnClick() {
        // Get this UI element to highlight, turn off highlight checkmark, and turn
        // on second highlight checkmark.
        TileShopUI.Instance.OnCategorySelected(this);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        isHovered = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        isHovered = false;
    }

    string GetLabel() {
        // Once any category is open, every category label stays empty, even when hovered.
        if (isHovered && !TileShopUI.Instance.IsCategorySelected) {
            return shopCategory;
        }
        return string.Empty;
    }

    /// <summary>
    /// Polled every frame, because whether a category is open changes through other buttons and
    /// through TileShopUI.
    /// </summary>
    void Update() {
        UpdateLabelDisplay();
    }

    public void UpdateLabelDisplay() {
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
