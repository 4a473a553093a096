/*
 * Floating popup label. Setup sets the text and starts a coroutine that, over fadeOutTime, fades
 * the text and its outline and moves the font size from base to final. The object then destroys
 * itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupFloatingText : MonoBehaviour {
    [Header("References")]
    public int baseFontSize;
    public int finalFontSize;
    public float fadeOutTime;

    private Text text;
    private Outline outline;
    public RectTransform RT { get; private set; }

    private void Awake() {
        text = GetComponent<Text>();
        outline = GetComponent<Outline>();
        RT = GetComponent<RectTransform>();
    }

    // Use this for initialization
    public void Setup(string t) {
        text.text = t;
        StartCoroutine(FadeOut());
    }

    private IEnumerator FadeOut() {
        float elapsedTime = 0;
        Color textColor = text.color;
        float startTextAlpha = textColor.a;
        Color outlineColor = outline.effectColor;
        float startOutlineAlpha = outlineColor.a;

        while (elapsedTime < fadeOutTime) {
            // t runs from 0 toward 1. With fadeOutTime 2 and 0.5s elapsed, alpha is 75% of its
            // start value and a font going from 20 to 40 is at 25.
            float t = elapsedTime / fadeOutTime;
            float invT = (1.0f - t);

            textColor.a = startTextAlpha * invT;
            text.color = textColor;

            outlineColor.a = startOutlineAlpha * invT;
            outline.effectColor = outlineColor;

            text.fontSize = Mathf.RoundToInt(Mathf.Lerp(baseFontSize, finalFontSize, t));

            // Time.deltaTime is scaled, so the fade stops while timeScale is 0.
            yield return null;
            elapsedTime += Time.deltaTime;
        }

        Destroy(gameObject);
    }
}
