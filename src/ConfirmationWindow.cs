/*
 * A yes/no dialog. Popup shows it with its three texts and stores a callback, and each button
 * passes true or false to that callback before hiding the window.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmationWindow : MonoBehaviour
{
    public Text titleText;
    public Text yesButtonText;
    public Text noButtonText;

    private Utilities.BoolFunctionDelegate callback;

    public bool IsOpen()
    {
        return gameObject.activeSelf;
    }

    void Update()
    {
        // Escape hides the window without calling the callback, so the caller gets no answer.
        // Update only runs while the window is active.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
        }
    }

    public void Popup(string mainText, string yesText, string noText, Utilities.BoolFunctionDelegate callback)
    {
        gameObject.SetActive(true);
        titleText.text = mainText;
        yesButtonText.text = yesText;
        noButtonText.text = noText;
        this.callback = callback;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void OnYesPressed()
    {
        if(callback != null)
        {
            callback(true);
        }
        Close();
    }

    public void OnNoPressed()
    {
        if (callback != null)
        {
            callback(false);
        }
        Close();
    }
}
