// Stand-in for DOTween (DG.Tweening): the one tween src uses, Transform.DOScaleY, advanced on the
// player loop (PlayerLoop.Frame) with DOTween's default ease (OutQuad), and OnComplete.
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal TweenCallback onComplete;
        /// <summary>
        /// DOTween exposes IsComplete() as an extension method; this stub makes it a property.
        /// </summary>
        public bool IsComplete { get; protected set; }
    }

    public abstract class Tweener : Tween
    {
    }

    sealed class ScaleYTweener : Tweener
    {
        readonly Transform target;
        readonly float endValue;
        readonly float duration;
        float startValue;
        float elapsed;
        bool started;

        public ScaleYTweener(Transform target, float endValue, float duration)
        {
            this.target = target;
            this.endValue = endValue;
            this.duration = duration;
            PlayerLoop.Frame += Advance;
        }

        void Advance(float deltaTime)
        {
            // Like DOTween's safe mode, a tween whose target was destroyed is killed silently.
            if (target == null)
            {
                PlayerLoop.Frame -= Advance;
                return;
            }
            if (!started)
            {
                startValue = target.localScale.y;
                started = true;
            }
            elapsed += deltaTime;
            float t = duration <= 0f ? 1f : System.Math.Min(elapsed / duration, 1f);
            float eased = t * (2f - t);
            Vector3 s = target.localScale;
            target.localScale = new Vector3(s.x, startValue + (endValue - startValue) * eased, s.z);
            if (t >= 1f)
            {
                PlayerLoop.Frame -= Advance;
                IsComplete = true;
                onComplete?.Invoke();
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return new ScaleYTweener(target, endValue, duration);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
