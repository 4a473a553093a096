/*
 * Labels a tile overlay toggle button and forwards its clicks to UIController with its mode and
 * resource type. The label is rebuilt every LateUpdate from the hover state. For resource modes it
 * also reads the resource rules, the player's stock and the tile currently chosen in TileShopUI,
 * so it follows changes in them without any events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TileOverlaySelectionButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public UIController.TileOverlayMode mode;
    /// <summary>
    /// Only read for modes other than the four fixed ones, where it indexes the resource rules and
    /// the player's stock.
    /// </summary>
    public ResourceType resourceType = ResourceType.MAX;
    Text text;
    Button button;
    bool isHovered = false;
    void Awake() {
        text = GetComponentInChildren<Text>();
        button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    void OnClick() {
        UIController.Instance.OnTileOverlayButtonPushed(mode, resourceType);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        isHovered = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        isHovered = false;
    }

    /// <summary>
    /// The four fixed modes show text only while hovered. Any other mode is treated as a resource
    /// graph.
    /// </summary>
    string GetLabel() {
        if (mode == UIController.TileOverlayMode.Off) {
            if (isHovered) {
                return "Hide Bar Graphs";
            } else {
                return string.Empty;
            }
        } else if (mode == UIController.TileOverlayMode.CurrentEfficiency) {
            if (isHovered) {
                return "Toggle Efficiency Graph";
            } else {
                return string.Empty;
            }
        } else if (mode == UIController.TileOverlayMode.Ambiance) {
            if (isHovered) {
                return "Ambiance";
            } else {
                return string.Empty;
            }
        } else if (mode == UIController.TileOverlayMode.Pollution) {
            if (isHovered) {
                return "Pollution";
            } else {
                return string.Empty;
            }
        }

        string s;
        if (isHovered) {
            s = $"Toggle {DataController.Instance.rules.resources[resourceType].name} Graph";
        } else {
            s = string.Empty;
        }

        // Bankable resources always show the player's amount, hovered or not. When not hovered
        // this leaves a trailing space, e.g. "5 ".
        if (DataController.Instance.rules.resources[resourceType].bankable) {
            int resourceAmount = Player.Instance.resources[resourceType];
            string resourceDisplay = resourceAmount.ToString();

            // Check if to show red costs (red if can't afford)
            if (TileShopUI.Instance.CurrentTile != null) {
                int costAmount = TileShopUI.Instance.CurrentTile.costAmounts[(int)resourceType];
                string colorString = string.Empty;
                // With 5 in stock and a cost of 8 this gives "5<color=red> (-8)</color>". A cost
                // of 0 adds nothing.
                if (costAmount > resourceAmount) {
                    colorString = "<color=red>";
                } else {
                    colorString = "<color=lime>";
                }

                if (costAmount > 0) {
                    resourceDisplay += $"{colorString} (-{costAmount})</color>";
                }
            }

            s = $"{resourceDisplay} {s}";
        }

        return s;
    }

    /// <summary>
    /// Runs every frame, so stock and cost changes show up without any call from outside.
    /// </summary>
    void LateUpdate() {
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
