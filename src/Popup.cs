/*
 * Gives a popup an entrance animation each time it is enabled, chosen in the inspector: a DOTween
 * scale-up from zero, or a background stretch followed by a content slide-in.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public enum PopupShowType
{
    Scaling,
    SlidingSide,
    None
}

public class Popup : MonoBehaviour
{
    [SerializeField] PopupShowType enableType;

    protected void OnEnable()
    {
        switch (enableType)
        {
            case PopupShowType.Scaling:
                GetComponent<RectTransform>().localScale = Vector3.zero;
                GetComponent<RectTransform>().DOScale(1, 0.5f).SetEase(Ease.OutBack);
                break;
            case PopupShowType.SlidingSide:
                StartCoroutine(SlideSide());
                break;
            case PopupShowType.None:
                break;
        }
    }

    IEnumerator SlideSide()
    {
        RectTransform background = transform.FindChild("Background").GetComponent<RectTransform>();
        RectTransform container = transform.FindChild("Container").GetComponent<RectTransform>();
        // -1500 * left is +1500 on x, so the Container starts off to the right; the Background and
        // Container children must exist.
        container.localPosition = -1500 * Vector3.left;
        background.localScale = new Vector3(1, 0, 1);
        background.DOScaleY(1, 0.5f).SetEase(Ease.OutBack);

        // Waits for the 0.5s background tween before sliding the container to x 0.
        yield return new WaitForSeconds(0.5f);

        container.DOLocalMoveX(0, 0.5f).SetEase(Ease.OutSine);
    }
}
