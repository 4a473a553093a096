using UnityEngine;
using UnityEngine.UI;

public class HorizontalAdjustment : MonoBehaviour
{

    RectTransform rt;
    // Use this for initialization
    void Start()
    {

        rt = GetComponent(typeof(RectTransform)) as RectTransform;
    }

    // Update is called once per frame
    void Update()
    {
        // Width is recomputed every frame at 1.28 per child, so 5 children give 6.4.
        rt.sizeDelta = new Vector2(transform.childCount * 1.28f, rt.sizeDelta.y);
    }
}
