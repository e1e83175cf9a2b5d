/*
 * Makes the eyes blink at random intervals for as long as the object is enabled.
 */
using UnityEngine;
using System.Collections;

public class EyeBlinking : MonoBehaviour {

    [SerializeField]
    private GameObject eyes;
    [SerializeField]
    private float duration;

    void OnEnable()
    {
        // Enabling the object always starts with the eyes shown, so a disable in mid-blink does
        // not leave them hidden.
        eyes.SetActive(true);
        StartCoroutine(Blinking());
    }

    private IEnumerator Blinking()
    {
        yield return new WaitForSeconds(Random.Range(duration, duration * 1.5f));
        eyes.SetActive(false);
        yield return new WaitForSeconds(0.1f);
        eyes.SetActive(true);
        StartCoroutine(Blinking());
    }
}
