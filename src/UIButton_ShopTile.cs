/*
 * One pooled tile button in the shop. TileShopUI loads a tile into it, and a click reports that
 * tile back as the selection. Each frame it darkens itself when the tile can't be built and, while
 * hovered, keeps the tile info screen showing that tile.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIButton_ShopTile : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    static readonly Color invalidColor = new Color(0.35f, 0f, 0f, 0.8f);

    public TileLoader data { get; private set; }
    Image image;
    Button button;
    bool isHovered = false;
    void Awake() {
        image = GetComponent<Image>();
        button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    void OnClick() {
        TileShopUI.Instance.OnTileSelected(this, data);
    }

    void OnEnable() {
        // Pooled buttons are hidden and shown again, so this clears any hover left from before and
        // the button doesn't start out showing info.
        isHovered = false;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        isHovered = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        isHovered = false;
        TileInfoScreen.Instance.Hide();
    }

    /// <summary>
    /// A tile is unbuildable when the player can't afford it or it has reached its maximum count.
    /// Buildable tiles get a clear overlay.
    /// </summary>
    bool CanBuild () {
        if (!GameManager.Instance.CanAffordTile(data)) {
            return false;
        }

        if (!GameManager.Instance.BelowMaxForTile(data)) {
            return false;
        }

        return true;
    }

    void Update() {
        if (CanBuild()) {
            image.color = Color.clear;
        } else {
            image.color = invalidColor;
        }

        if (isHovered) {
            TileInfoScreen.Instance.Show((data));
        }
    }

    public void LoadData (TileLoader loader) {
        data = loader;
        image.sprite = GameManager.Instance.GetTileThumbnail(loader.tileName);
    }
}
