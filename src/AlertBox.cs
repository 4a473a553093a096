/*
 * A single on-screen alert dialog reached through the static Instance. Show fills its title, body
 * and button texts, opens the dialog and plays the "alert_box" sound. Close hides it and runs the
 * callback given to the latest Show.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlertBox : MonoBehaviour
{
    public GameObject mainGroup;

    public Text titleText;
    public Text bodyText;
    public Text buttonText;

    Utilities.EmptyFunctionDelegate callback;

    public static AlertBox Instance { get; private set; }

    void Awake()
    {
        // Instance is set before Close, so it exists once Awake has run. Close here only hides the
        // dialog because no callback is stored yet.
        Instance = this;
        Close();
    }

    public void Show(string title, string body, string button = "Great!", Utilities.EmptyFunctionDelegate callback = null)
    {
        mainGroup.SetActive(true);
        titleText.text = title;
        bodyText.text = body;
        buttonText.text = button;
        this.callback = callback;
        AudioManager.PlayEffectClip("alert_box", true);
    }

    public void Close()
    {
        mainGroup.SetActive(false);
        if(callback != null)
        {
            callback.Invoke();
        }
    }

    public void Test()
    {
        Show("Bob Says", "You can create the world you want to see and be a part of. You have that power. You're the greatest thing that has ever been or ever will be. You're special. You're so very special. Just let this happen. We just let this flow right out of our minds.");
    }
}
