/*
 * Bobs a UI element up and down around a fixed rest position for as long as it is enabled.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class ImageJumper : MonoBehaviour
{
    [SerializeField]
    private float amplitude;
    [SerializeField]
    private float period;

    Vector3 startPos;
    bool setStartPos;

    void OnEnable()
    {
        // The rest position is captured only on the first enable, so re-enabling after a disable
        // in mid-jump does not shift the baseline.
        if (!setStartPos)
        {
            startPos = transform.localPosition;
            setStartPos = true;
        }
        transform.localPosition = startPos;
        StartCoroutine(Jumper());
    }

    private IEnumerator Jumper()
    {
        // For example, with an amplitude of 20 and a period of 1, the element eases up 20 units
        // over 0.5 seconds and back down over the next 0.5 seconds.
        transform.DOLocalMoveY(startPos.y + amplitude, period / 2).SetEase(Ease.OutSine);
        yield return new WaitForSeconds(period / 2);
        transform.DOLocalMoveY(startPos.y, period / 2).SetEase(Ease.InSine);
        yield return new WaitForSeconds(period / 2);
        StartCoroutine(Jumper());

    }
}
