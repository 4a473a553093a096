/*
 * Plays a video clip over the level with the game paused. PlayVideo sets the time scale to 0 and
 * starts a coroutine that shows the panel, waits for playback, then sizes the image to the clip.
 * Once the video stops or the panel is clicked, FadeOut fades the group away in unscaled time,
 * then HideAndFinish hides it, resumes time and tells GameManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class InLevelVideoScreen : MonoBehaviour
{
    public GameObject mainGroup;
    public VideoPlayer video;
    public float fadeOutTime;

    CanvasGroup ourGroup;

    bool videoStarted;
    bool isFading;

    public RectTransform scalerT;

    public static InLevelVideoScreen Instance { get; private set; }

    public bool IsOpen
    {
        get
        {
            return mainGroup.activeSelf;
        }
    }

    void Awake()
    {
        Instance = this;
        ourGroup = GetComponent<CanvasGroup>();
    }

    public void PlayVideo(VideoClip clip)
    {
        Time.timeScale = 0;
        StartCoroutine(DoPlayVideo(clip));
    }

    IEnumerator DoPlayVideo(VideoClip clip)
    {
        mainGroup.SetActive(true);
        var image = video.GetComponent<RawImage>();
        video.clip = clip;
        video.Play();
        // videoStarted stays false until playback begins, so Update does not treat a video that is
        // still preparing as finished.
        while(!video.isPlaying)
        {
            yield return null;
        }
        videoStarted = true;
        image.texture = video.texture;
        image.color = Color.white;

        var scaleResolution = scalerT.sizeDelta;
        var width = scaleResolution.x;
        // The height keeps the clip's aspect ratio at the scaler's width. For example, width 1920
        // with a 1280 by 720 clip gives 1080.
        var height = width * clip.height / clip.width;
        var T = image.rectTransform;
        T.sizeDelta = new Vector2(width, height);

    }

    void Update()
    {
        if (videoStarted && !isFading && !video.isPlaying)
        {
            StartCoroutine(FadeOut());
        }
    }

    IEnumerator FadeOut()
    {
        isFading = true;
        ourGroup.blocksRaycasts = false;
        float ellapsedTime = 0;
        while(ellapsedTime < fadeOutTime)
        {
            var perc = 1 - (ellapsedTime / fadeOutTime);
            ourGroup.alpha = perc;
            yield return null;
            // Unscaled time is needed because the time scale is 0 during the video. Alpha falls
            // from 1 toward 0 over fadeOutTime.
            ellapsedTime += Time.unscaledDeltaTime;
        }
        HideAndFinish();
    }

    private void HideAndFinish()
    {
        mainGroup.SetActive(false);
        Time.timeScale = 1;
        GameManager.Instance.OnStartVideoCompleted();
    }

    public void OnMouseClick()
    {
        if (!isFading)
        {
            StartCoroutine(FadeOut());
        }

    }
}
