/*
 * Counts rapid taps and applies the selected cheat once tapCount of them arrive, each within a
 * second of the one before; Level50 sets the stored level to 50.
 */
using UnityEngine;

public enum CheatType
{
    Level50
}

public class CheatController : MonoBehaviour
{
    [SerializeField] private CheatType type;
    [SerializeField] private int tapCount = 3;
    public int currTapCount = 0;
    private float time = 0;

    public void Tap()
    {
        // A gap over one unscaled second makes this tap the first of a new run.
        if (Time.unscaledTime - time > 1f)
        {
            currTapCount = 1;
        }
        else
        {
            currTapCount++;
            if (currTapCount == tapCount)
            {
                currTapCount = 0;
                CheckCheat();
            }
        }
        time = Time.unscaledTime;
    }

    private void CheckCheat()
    {
        switch (type)
        {
            case CheatType.Level50:
                Storage.Instance.Level = 50;
                break;
        }
    }
}
