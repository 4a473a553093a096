/*
 * Shows a text message by cloning a template object under a parent, after destroying the parent's
 * inactive children other than the template.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMessageManager : MonoBehaviour
{
    public static UIMessageManager Instance { get; private set; }

    public GameObject messagePrefab;
    public Transform messagesParent;

    private void Awake()
    {
        Instance = this;
    }

    public void ShowMessage(string text)
    {
        // Messages that have faded away deactivate themselves
        for (int i = 0; i < messagesParent.childCount; i++)
        {
            GameObject old = messagesParent.GetChild(i).gameObject;
            // The template may be an inactive child of the same parent, so it is skipped.
            if (!old.activeSelf && old != messagePrefab)
            {
                // Destroy takes effect at the end of the frame, so childCount does not shrink
                // while this loop runs.
                Destroy(old);
            }
        }

        GameObject message = Instantiate(messagePrefab, messagesParent);
        message.SetActive(true);
        message.GetComponentInChildren<Text>().text = text;
    }
}
