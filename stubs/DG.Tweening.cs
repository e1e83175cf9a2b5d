// Stand-in for the tweening library (DG.Tweening), which can't be had here: a small working
// replacement for the calls the game makes. Each tween carries its value from where it is to the end
// over its duration as the engine's frames run; eases are applied as linear. A tween on a destroyed
// object stops.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutQuad,
        InCubic,
        InBack,
        OutBack
    }

    public enum PathType
    {
        Linear,
        CatmullRom
    }

    public class Tweener
    {
        private readonly UnityEngine.Object target;
        private readonly float duration;
        private readonly Action<float> apply;
        private float elapsed;

        internal Tweener(UnityEngine.Object target, float duration, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.apply = apply;
            Engine.tickers.Add(Tick);
        }

        private bool Tick()
        {
            if (target == null)
            {
                return false;
            }
            elapsed += Time.deltaTime;
            bool done = elapsed >= duration - 1e-4f;
            apply(done ? 1f : elapsed / duration);
            return !done;
        }

        public Tweener SetEase(Ease ease)
        {
            return this;
        }
    }

    public static class ShortcutExtensions
    {
        private static Tweener To(Transform t, Vector3 from, Vector3 to, float duration, Action<Vector3> set)
        {
            return new Tweener(t, duration, k => set(Vector3.Lerp(from, to, k)));
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return To(t, t.localScale, Vector3.one * endValue, duration, v => t.localScale = v);
        }

        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
        {
            Vector3 s = t.localScale;
            return To(t, s, new Vector3(s.x, endValue, s.z), duration, v => t.localScale = new Vector3(t.localScale.x, v.y, t.localScale.z));
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return To(t, t.localPosition, endValue, duration, v => t.localPosition = v);
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false)
        {
            Vector3 p = t.localPosition;
            return To(t, p, new Vector3(endValue, p.y, p.z), duration, v => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z));
        }

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false)
        {
            Vector3 p = t.localPosition;
            return To(t, p, new Vector3(p.x, endValue, p.z), duration, v => t.localPosition = new Vector3(t.localPosition.x, v.y, t.localPosition.z));
        }

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration)
        {
            return To(t, t.localEulerAngles, endValue, duration, v => t.localEulerAngles = v);
        }

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration)
        {
            return To(t, t.eulerAngles, endValue, duration, v => t.eulerAngles = v);
        }

        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear)
        {
            return Path(t, t.position, path, duration, v => t.position = v);
        }

        public static Tweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear)
        {
            return Path(t, t.localPosition, path, duration, v => t.localPosition = v);
        }

        /// <summary>Through the waypoints in straight legs at an even speed.</summary>
        private static Tweener Path(Transform t, Vector3 start, Vector3[] path, float duration, Action<Vector3> set)
        {
            var points = new Vector3[path.Length + 1];
            points[0] = start;
            path.CopyTo(points, 1);
            float length = 0;
            for (int i = 1; i < points.Length; i++)
            {
                length += Vector3.Distance(points[i - 1], points[i]);
            }
            return new Tweener(t, duration, k =>
            {
                float left = k * length;
                for (int i = 1; i < points.Length; i++)
                {
                    float leg = Vector3.Distance(points[i - 1], points[i]);
                    if (left <= leg || i == points.Length - 1)
                    {
                        set(leg > 0 ? Vector3.Lerp(points[i - 1], points[i], left / leg) : points[i]);
                        return;
                    }
                    left -= leg;
                }
            });
        }

        public static Tweener DOFillAmount(this Image image, float endValue, float duration)
        {
            float from = image.fillAmount;
            return new Tweener(image, duration, k => image.fillAmount = from + (endValue - from) * k);
        }
    }
}
