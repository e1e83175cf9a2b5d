/*
 * Repeats a cycle while enabled: wait durationBetweenPulses, scale up to amplitude and back to 1
 * pulseCount times, then start a fresh coroutine to begin again.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class PulsationAnimation : MonoBehaviour
{
    [SerializeField] private float amplitude = 1.1f;
    [SerializeField] private float durationBetweenPulses = 3f;
    [SerializeField] private float duration = 0.5f; //In seconds
    [SerializeField] private int pulseCount = 2;

    private void OnEnable()
    {
        StartCoroutine(Pulse());
    }

    private IEnumerator Pulse()
    {
        yield return new WaitForSeconds(durationBetweenPulses);
        for (int i = 0; i < pulseCount; i++)
        {
            // Each tween takes half of duration, and the matching wait keeps the next tween from
            // starting before it ends.
            transform.DOScale(amplitude, duration / 2f);
            yield return new WaitForSeconds(duration / 2f);
            transform.DOScale(1f, duration / 2f);
            yield return new WaitForSeconds(duration / 2f);
        }
        StartCoroutine(Pulse());
    }
}
