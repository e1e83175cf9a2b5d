/*
 * Raises and lowers the eyebrows upCount times about every five seconds while the object is
 * enabled.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class EyebworsController : MonoBehaviour
{
    [SerializeField]
    private GameObject eyebrows;
    [SerializeField]
    private float amplitude;
    [SerializeField]
    private float duration = 0.5f;
    [SerializeField]
    private int upCount = 2;

    void OnEnable()
    {
        StartCoroutine(Blinking());
    }

    private IEnumerator Blinking()
    {
        yield return new WaitForSeconds(5);

        // Each bob moves up by amplitude over half of duration and back down over the other half.
        // With the defaults, that is two 0.5-second bobs.
        for (int i = 0; i < upCount; i++)
        {
            // The target is taken from the current position, so the eyebrows return to their start
            // only if each tween finishes within its wait.
            eyebrows.transform.DOLocalMoveY(eyebrows.transform.localPosition.y + amplitude, duration / 2).SetEase(Ease.Linear);
            yield return new WaitForSeconds(duration / 2);
            eyebrows.transform.DOLocalMoveY(eyebrows.transform.localPosition.y - amplitude, duration / 2).SetEase(Ease.Linear);
            yield return new WaitForSeconds(duration / 2);
        }

        StartCoroutine(Blinking());
    }
}
