/*
 * Makes a score label drift upward and fade out, a fixed step on every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupScore : MonoBehaviour
{
    private Text text;
    private RectTransform rectTransform;

    [SerializeField]
    private float speedUp = 0.05f;

    void Awake()
    {
        text = GetComponent<Text>();
        rectTransform =  GetComponent<RectTransform>();
    }

    void Update()
    {
        rectTransform.position += Vector3.up * speedUp;
        // Alpha drops by 0.02 each frame, so a fully opaque label turns invisible after 50 frames.
        text.color = new Color(text.color.r, text.color.g, text.color.b, text.color.a - 0.02f);
    }
}
