/*
 * Draws a custom cursor. Each frame it hides the system cursor and moves an image to the mouse,
 * mapping screen pixels into this RectTransform's size; the scanline effect follows the saved
 * options.
 */
using UnityEngine;
using UnityEngine.UI;

public class MouseCursorManager : MonoBehaviour
{
    public Image cursorImage;
    private RectTransform RT;
    private RectTransform cursorRT;
    public CameraFilterPack_TV_ARCADE_3 scanlinesEffect;

    private void Awake()
    {
        RT = GetComponent<RectTransform>();
        cursorRT = cursorImage.GetComponent<RectTransform>();
        OptionsData options = AppManager.Instance.LoadOptionsData();

        scanlinesEffect.enabled = options.useScanlines;
    }

    private void Update()
    {
        Cursor.visible = false;
        Vector2 cursorPos = cursorRT.anchoredPosition;
        Vector2 sizeDelta = RT.sizeDelta;
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        // Scales pixels to rect units: mouse x 480 on a 1920-pixel-wide screen with a 960-wide
        // rect gives 240.
        float x = Input.mousePosition.x * sizeDelta.x / screenWidth;
        float y = Input.mousePosition.y * sizeDelta.y / screenHeight;
        cursorPos.x = x;
        cursorPos.y = y;
        cursorRT.anchoredPosition = cursorPos;
    }
}
