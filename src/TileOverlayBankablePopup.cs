using UnityEngine;

/// <summary>
/// Floating sprite that rises steadily, then fades out and deactivates itself. Awake leaves it
/// hidden until Popup is called.
/// </summary>
public class TileOverlayBankablePopup : MonoBehaviour {
    public SpriteRenderer spriteR;
    float startFadeTime;
    float fadeTime;
    float elapsedTime;
    Color c;
    // initial position of the game object to avoid gameobject popping back to v0 after parent transform has moved
    Vector3 initialPosition = new Vector3(0f, 0f, 0f);
    void Awake() {
        // set the initial position based on the object on the UIController.
        initialPosition = gameObject.transform.position;
        gameObject.SetActive(false);
    }

    void Update() {
        // increase the position of the object y = t
        gameObject.transform.Translate(new Vector3(0f, 10f * Time.deltaTime, 0f));
        // Before startFadeTime the sprite only rises at full alpha. A fadeTime of zero or less
        // hides it on the first fading frame, before any division.
        if(Time.time >= startFadeTime) {
            elapsedTime += Time.deltaTime;
            if(elapsedTime >= fadeTime) {
                gameObject.SetActive(false);
            } else {
                // fade the object out in fade time
                float newAlpha = 1-(elapsedTime / fadeTime);
                c.a = newAlpha;
                spriteR.color = c;
            }
        }
    }

    public void Popup(Color color, Sprite sprite, float startFadeAfter, float fadeTime) {
        // c keeps the base color so Update can rewrite only its alpha.
        spriteR.color = c =color;
        spriteR.sprite = sprite;

        startFadeTime = Time.time + startFadeAfter;
        this.fadeTime = fadeTime;
        elapsedTime = 0;

        // reset the position
        gameObject.transform.position = initialPosition;
        gameObject.SetActive(true);
    }
}
