/*
 * One icon-and-label slot in the tile info screen, which can be shown with a color tint, shown in
 * red, or hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileInfoScreenResource : MonoBehaviour {
    public Image image;
    public Text text;

    public void Show(Sprite sprite, string label) {
        Show(sprite, label, Color.white, false);
    }

    public void Show(Sprite sprite, string label, Color color, bool tintRed = false) {
        gameObject.SetActive(true);
        image.sprite = sprite;
        text.text = label;
        // Red overrides both the icon and the text. Otherwise the text goes back to white, since
        // slots are reused between tiles.
        if (tintRed) {
            image.color = Color.red;
            text.color = Color.red;
        }
        else {
            image.color = color;
            text.color = Color.white;
        }
    }

    public void Hide() {
        gameObject.SetActive(false);
    }
}
