/*
 * Blinks the object's MeshRenderer a set number of times. DoFlash sets the count and switches the
 * renderer on, then Update alternates on and off phases on a countdown timer until the count is
 * spent and the renderer is off.
 */
using UnityEngine;

public class TileOverlayPopupFlasher : MonoBehaviour {
    public float flashTimeOn = .2f;
    public float flashTimeOff = .2f;

    int flashesRemaining;
    float timer;
    
    MeshRenderer R;
    void Awake () {
        R = GetComponent<MeshRenderer>();
    }
    void Update () {
        // This keeps running while the renderer is lit even after the count reaches zero, so the
        // last flash still switches off. DoFlash(3) gives on, off, on, off, on, off and then
        // stops.
        if (flashesRemaining > 0 || R.enabled) {
            timer -= Time.deltaTime;
            if (timer <= 0) {
                if (R.enabled) {
                    SwitchOff();
                } else {
                    SwitchOn();
                }
            }
        }
    }
    void SwitchOn () {
        R.enabled = true;
        timer = flashTimeOn;
        // The count drops on each switch-on, so flashCount is the number of lit phases.
        flashesRemaining--;
    }
    void SwitchOff () {
        R.enabled = false;
        timer = flashTimeOff;
    }
    public void DoFlash (int flashCount = 3) {
        flashesRemaining = flashCount;
        SwitchOn();
    }
}
