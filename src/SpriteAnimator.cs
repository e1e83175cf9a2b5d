/*
 * Cycles an Image through the sprite array at fps frames per second on the fixed timestep.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteAnimator : MonoBehaviour
{
    [SerializeField] private int fps = 10;
    [SerializeField] private Sprite[] sprite;
    private int length;
    private int index = 0;
    private float time = 0f;

    private Image image;

    private void Awake()
    {
        length = sprite.Length;
        image = GetComponent<Image>();
    }

    private void FixedUpdate()
    {
        // Elapsed time times fps picks the frame, wrapped by length; fps 10 at 0.25 s gives frame
        // 2.
        index = (int) (time * fps) % length;
        time += Time.fixedDeltaTime;
        image.sprite = sprite[index];
    }
}
