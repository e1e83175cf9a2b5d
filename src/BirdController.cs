/*
 * Flies a UI bird once across the screen and then removes it.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class BirdController : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(BirdMovement());
    }

    private IEnumerator BirdMovement()
    {
        Vector3 startVector = transform.GetComponent<RectTransform>().localPosition;
        // The end point mirrors x across the parent's origin and shifts y by an integer offset
        // from -600 to 599.
        Vector3 endVector = new Vector3(-startVector.x, startVector.y + Random.Range(-600, 600), startVector.z);
        // Integer Random.Range excludes its maximum, so the flight lasts 5 to 9 whole seconds.
        float speed = Random.Range(5, 10);

        transform.GetComponent<RectTransform>().DOLocalMove(endVector, speed).SetEase(Ease.Linear);
        yield return new WaitForSeconds(speed);

        Destroy(gameObject);
    }
}
