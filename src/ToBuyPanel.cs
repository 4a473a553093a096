/*
 * Shows the thumbnail of the tile being bought, follows a screen point given by the caller, and
 * shows a status text. Both are tinted red when the tile can't be placed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToBuyPanel : MonoBehaviour {
    // set by editor
    public Image thumbnailImage;
    public Text text;
    RectTransform RT;
    public RectTransform scalerT;
    public float xOffset;
    public float yOffset;
    void Awake () {
        // UpdatePosition relies on this cached RectTransform, so it needs Awake to have run.
        RT = GetComponent<RectTransform>();
    }

    public void SetTileToBuy (TileLoader toBuy) {
        thumbnailImage.sprite = GameManager.Instance.GetTileThumbnail(toBuy.tileName);
    }

    public void Show () {
        gameObject.SetActive(true);
    }

    public void Hide () {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// x and y arrive in screen pixels and are scaled into scalerT's size, then offset. For
    /// example, x 960 on a 1920-wide screen with a 1280-wide scaler gives 640 plus xOffset. An
    /// empty displayString hides the text.
    /// </summary>
    public void UpdatePosition(float x, float y, string displayString, bool canPlace) {
        Vector2 v = RT.anchoredPosition;

        Vector2 scale = scalerT.sizeDelta;
        float w = Screen.width, h = Screen.height;

        x = x * scale.x / w;
        x += xOffset;

        y = y * scale.y / h;
        y += yOffset;

        v.x = x;
        v.y = y;

        RT.anchoredPosition = v;

        if (string.IsNullOrEmpty(displayString)) {
            text.gameObject.SetActive(false);
        } else {
            text.text = displayString;
            text.gameObject.SetActive(true);
        }

        if (canPlace) {
            thumbnailImage.color = Color.white;
            text.color = Color.white;
        } else {
            thumbnailImage.color = Color.red;
            text.color = Color.red;
        }
    }
}
