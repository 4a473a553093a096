/*
 * A progress bar for a tile resource. UpdateFillAmount sets the image fill, dims the bar's canvas
 * group to half opacity when the amount is exactly 0, and restores full opacity for any other
 * amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class TileOverlay_ResourceBar : MonoBehaviour
{
    public Image progressBar;

    CanvasGroup canvasGroup;
    
    // Use this for initialization
    void Awake()
    {
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void UpdateFillAmount(float amount)
    {
        progressBar.fillAmount = amount;
        if(amount == 0)
        {
            canvasGroup.alpha = 0.5f;
        }
        else
        {
            canvasGroup.alpha = 1;
        }
    }
}
