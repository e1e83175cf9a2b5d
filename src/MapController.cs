/*
 * On enable, refreshes every level button up to the player's saved level and starts a coroutine
 * that keeps spawning bird objects at random intervals.
 */
using System.Collections;
using UnityEngine;

public class MapController : MonoBehaviour
{
    [SerializeField] GameObject birdPrefab;

    private void OnEnable()
    {
        StartCoroutine(BirdCreator());
        UpdateMap();
    }

    private void UpdateMap()
    {
        int stars = 0;
        // Levels below the saved one get the done look; with saved Level 3, buttons 1 and 2 unlock
        // and 3 becomes current.
        for (int i = 1; i < Storage.Instance.Level; i++)
        {
            stars = Storage.Instance.GetLevelStars(i);
            transform.Find("Container/Levels/" + i).GetComponent<LevelButton>().Unlock(stars);
        }

        stars = Storage.Instance.GetLevelStars(Storage.Instance.Level);
        transform.Find("Container/Levels/" + Storage.Instance.Level).GetComponent<LevelButton>().SetCurrent(stars);
    }

    private IEnumerator BirdCreator()
    {
        // The int overload excludes the maximum, so the wait is 1 to 6 whole seconds.
        yield return new WaitForSeconds(Random.Range(1, 7));
        // Yields 1 or -1, choosing the spawn side and mirroring the x scale.
        int sign = (int)Mathf.Sign(Random.Range(-100f, 100f));
        GameObject bird = Instantiate(birdPrefab, transform.FindChild("Container"));
        bird.GetComponent<RectTransform>().localScale = new Vector3(sign * 2, 2, 1);
        bird.GetComponent<RectTransform>().localPosition = new Vector2(sign * 1100, Random.Range(0, 5000));

        StartCoroutine(BirdCreator());
    }
}
