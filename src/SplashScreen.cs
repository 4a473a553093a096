/*
 * Intro splash that waits for a video to start and sizes its image to the clip's aspect ratio. It
 * fades out when the video ends or on a click, then unblocks the main menu and hides itself. The
 * static firstLoad flag survives scene reloads, so returning to this scene goes straight to the
 * menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class SplashScreen : MonoBehaviour {
    public RectTransform scaler;
    public GameObject mainGroup;
    public VideoPlayer video;
    public CanvasGroup mainMenuGroup;

    public float fadeOutTime;

    private static bool firstLoad = true;
    private CanvasGroup ourGroup;
    private bool videoStarted;
    private bool isFading;

    private void Awake() {
        if (firstLoad) {
            firstLoad = false;
            ourGroup = GetComponent<CanvasGroup>();
        }
        else {
            HideAndActivateMainMenu();
        }
    }

    private IEnumerator Start() {
        mainGroup.SetActive(true);

        RawImage image = video.GetComponent<RawImage>();
        // Waits frame by frame until the player reports playback, so the video texture is ready
        // before it is shown.
        while (!video.isPlaying) {
            yield return null;
        }
        videoStarted = true;

        image.texture = video.texture;
        image.color = Color.white;

        VideoClip clip = video.clip;
        float width = scaler.sizeDelta.x;
        // Keeps the clip's aspect ratio: a 1920-wide scaler and a 1280×720 clip give a height of
        // 1080.
        float height = width * clip.height / clip.width;
        RectTransform T = image.rectTransform;
        T.sizeDelta = new Vector2(width, height);
    }

    private void Update() {
        // videoStarted stops this from firing before playback begins, and isFading prevents a
        // second fade.
        if (videoStarted && !isFading && !video.isPlaying) {
            StartCoroutine(FadeOut());
        }
    }

    private IEnumerator FadeOut() {
        isFading = true;
        ourGroup.blocksRaycasts = false;

        float ellapsedTime = 0;
        while (ellapsedTime < fadeOutTime) {
            float t = 1.0f - ellapsedTime / fadeOutTime;
            ourGroup.alpha = t;
            yield return null;
            // Unscaled time lets the fade run even while timeScale is 0.
            ellapsedTime += Time.unscaledDeltaTime;
        }

        HideAndActivateMainMenu();
    }

    private void HideAndActivateMainMenu() {
        mainMenuGroup.blocksRaycasts = true;
        gameObject.SetActive(false);
    }

    public void OnMouseClick() {
        if (!isFading) {
            StartCoroutine(FadeOut());
        }
    }
}
