/*
 * Loops a RectTransform's scale between amplitude and 1. The way out eases in and the way back
 * eases out, and each half takes half of period.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ScaleAnimation : MonoBehaviour
{
    [SerializeField] float amplitude;
    [SerializeField] float period;
    private RectTransform scale;

    void OnEnable()
    {
        scale = GetComponent<RectTransform>();
        StartCoroutine(ScaleAnim());
    }

    IEnumerator ScaleAnim()
    {
       
        scale.DOScale(amplitude, period / 2).SetEase(Ease.InSine);
        yield return new WaitForSeconds(period/2);
        scale.DOScale(1, period / 2).SetEase(Ease.OutSine);
        yield return new WaitForSeconds(period / 2);
        // Starting a new coroutine after both halves keeps the cycle repeating.
        StartCoroutine(ScaleAnim());
    }
}
