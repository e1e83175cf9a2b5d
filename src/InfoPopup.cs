/*
 * Runs the base popup entrance, then loops a hand graphic from startPoint to endPoint.
 */
using UnityEngine;

public class InfoPopup : Popup
{
    [SerializeField] RectTransform hand;
    [SerializeField] Vector2 startPoint;
    [SerializeField] Vector2 endPoint;

    private void OnEnable()
    {
        base.OnEnable();
        hand.localPosition = startPoint;
    }

    private void FixedUpdate()
    {
        // Moves a deltaTime fraction of the remaining gap per step, easing out until within 10
        // units.
        hand.localPosition = Vector2.Lerp(hand.localPosition, endPoint, Time.deltaTime);
        if (Vector2.Distance(hand.localPosition, endPoint) < 10)
        {
            hand.localPosition = startPoint;
        }
    }
}
