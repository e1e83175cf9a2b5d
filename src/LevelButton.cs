/*
 * Represents one map level button: the GameObject name supplies the level number, the button stays
 * disabled until the map calls Unlock or SetCurrent, and clicking opens that level's info.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
    [SerializeField] Sprite lockedIcon;
    [SerializeField] Sprite doneIcon;
    [SerializeField] Sprite currentIcon;
    [SerializeField] Sprite[] stars;

    Button btn;
    int level;

    private void Awake()
    {
        // Throws unless the object's name is a plain integer like "7".
        level = int.Parse(name);
        btn = GetComponent<Button>();
        btn.enabled = false;

        GetComponentInChildren<Text>().text = level.ToString();
    }

    public void Unlock(int stars)
    {
        GetComponent<Image>().sprite = doneIcon;
        // stars indexes the sprite array directly, so it must be in range.
        transform.FindChild("Rating").GetComponent<Image>().sprite = this.stars[stars];
        btn.enabled = true;
    }

    public void SetCurrent(int stars)
    {
        GetComponent<Image>().sprite = currentIcon;
        transform.FindChild("Rating").GetComponent<Image>().sprite = this.stars[stars];
        btn.enabled = true;
    }

    public void OpenLevel()
    {
        MainController.Instance.ShowLevelInfo(level);
    }
}
