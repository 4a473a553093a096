/*
 * Hooks the sibling Button's click in Awake so each press plays the clipId effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaySoundOnButtonPress : MonoBehaviour {
    public string clipId;

    private void Awake() {
        Button btn = GetComponent<Button>();
        btn.onClick.AddListener(OnClick);
    }

    private void OnClick() {
        AudioManager.PlayEffectClip(clipId, true);
    }
}
