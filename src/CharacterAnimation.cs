using UnityEngine;
using DG.Tweening;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Keeps a menu character alive with looping idle motions: random blinks and occasional head and
/// hand swings. Each loop is a coroutine started in Awake that starts a new copy of itself when it
/// ends. Blood plays a one-off sprite sequence on request.
/// </summary>
public class CharacterAnimation : MonoBehaviour
{ 
    [SerializeField]
    private RectTransform hand;
    [SerializeField] 
    private RectTransform head;
    [SerializeField] 
    private RectTransform eyes;
    [SerializeField] 
    private Image blood;
    [SerializeField] 
    private Sprite[] bloodSprites;
    [SerializeField] 
    private float headAmplitude;
    [SerializeField] 
    private float handAmplitude;
    [SerializeField] 
    private float headSpeed;
    [SerializeField]
    private float handSpeed;
    [SerializeField] 
    private float eyesPeriod;
    [SerializeField] private float durationBetweenAnim = 5f;

    private bool animateBlood;

    void Awake()
    {
        StartCoroutine(Blinking(eyesPeriod));
        StartCoroutine(CharacterMove(head, headSpeed, headAmplitude));
        StartCoroutine(CharacterMove(hand, handSpeed, handAmplitude));
    }

    /// <summary>
    /// Each cycle waits between half and all of durationBetweenAnim. It then rotates to amplitude
    /// over half of duration and back to zero over the other half. For example, with a duration of
    /// 1, each swing takes 0.5 seconds out and 0.5 seconds back.
    /// </summary>
    IEnumerator CharacterMove(RectTransform body, float duration, float amplitude)
    {
        yield return new WaitForSeconds(Random.Range(durationBetweenAnim / 2f, durationBetweenAnim));
        body.DOLocalRotate(Vector3.forward * amplitude, duration/2).SetEase(Ease.Linear);
        yield return new WaitForSeconds(duration / 2);
        body.DOLocalRotate(Vector3.zero, duration / 2).SetEase(Ease.Linear);
        yield return new WaitForSeconds(duration / 2);
        StartCoroutine(CharacterMove(body, duration, amplitude));
    }

    private IEnumerator Blinking(float duration)
    {
        // Blinks come at random gaps from duration to 1.5 times duration, and the eyes stay hidden
        // for 0.1 seconds.
        yield return new WaitForSeconds(Random.Range(duration, duration * 1.5f));
        eyes.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        eyes.gameObject.SetActive(true);
        StartCoroutine(Blinking(duration));
    }

    /// <summary>
    /// Being an iterator, it does nothing unless a caller passes it to StartCoroutine.
    /// </summary>
    public IEnumerator Blood()
    {
        // A call made while the sequence is already playing ends at once, so overlapping requests
        // don't interleave frames.
        if (!animateBlood)
        {
            animateBlood = true;
            float bloodSpeed = 0.2f;

            yield return new WaitForSeconds(1f);

            // With 8 sprites the whole sequence lasts 1 + 8 × 0.2 = 2.6 seconds before the first
            // sprite is restored.
            for (int i = 0; i < bloodSprites.Length; i++)
            {
                blood.sprite = bloodSprites[i];
                yield return new WaitForSeconds(bloodSpeed);
            }

            blood.sprite = bloodSprites[0];

            animateBlood = false;
        }
    }

}
