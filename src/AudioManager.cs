/*
 * Plays sound effects by id from Resources/Audio through the one AudioSource that the lazily
 * created AudioManager adds to itself. Each play reads the options file again to get its volume.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    public AudioSource effectsSource;

    private static HashSet<string> missingClips = new HashSet<string>();

    private void Awake()
    {
        Instance = this;
        effectsSource = gameObject.AddComponent<AudioSource>();
    }

    public static void PlayEffectClip(string id, bool playWhilePaused = false)
    {
        if (Time.timeScale == 0f && !playWhilePaused)
        {
            return;
        }

        AudioClip clip = Resources.Load<AudioClip>("Audio/" + id);
        if (!clip)
        {
            // HashSet.Add returns false for an id it already holds, so each missing clip is warned
            // about only once.
            if (missingClips.Add(id))
            {
                Debug.LogWarning("Missing audio clip: " + id);
            }
            return;
        }

        if (!Instance)
        {
            Utilities.Create<AudioManager>(true);
        }
        OptionsData options = AppManager.Instance.LoadOptionsData();
        // Swapping the clip and calling Play cuts off any effect that is still sounding.
        Instance.effectsSource.clip = clip;
        Instance.effectsSource.volume = options.masterVolume * options.effectsVolume;
        Instance.effectsSource.Play();
    }
}
