// Stand-in for the game engine's (Unity's) UI and event types: plain holders of what the game's
// scripts set and read; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1f;

        public void SetNativeSize() { }
    }

    public class Button : Behaviour { }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { calls.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}
