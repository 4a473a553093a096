/*
 * On each enable, resets the object's Image and child Text to full opacity, waits two seconds,
 * fades both out and then deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeAwayOnEnable : MonoBehaviour
{
    Image image;
    Text text;

    void OnEnable()
    {
        image = transform.GetComponent<Image>();
        text = transform.GetComponentInChildren<Text>();
        image.color = new Color(image.color.r, image.color.g, image.color.b, 1f);
        text.color = new Color(text.color.r, text.color.g, text.color.b, 1f);
        StartCoroutine("FadeAway");
    }

    IEnumerator FadeAway()
    {
        yield return new WaitForSeconds(2f);
        float i = 0;
        // Each step lowers alpha by 0.05 every 0.025 seconds. Starting from 1, the fade takes
        // about 20 steps, near half a second, and stops once either alpha reaches 0.
        while (image.color.a > 0 && text.color.a > 0)
        {

            i += 0.1f;
            image.color = new Color(image.color.r, image.color.g, image.color.b, image.color.a - 0.05f);
            text.color = new Color(text.color.r, text.color.g, text.color.b, text.color.a - 0.05f);
            yield return new WaitForSeconds(.025f);

        }
        
        gameObject.SetActive(false);
        
    }
}
