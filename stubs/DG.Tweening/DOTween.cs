// Replacement of the DOTween tween library: tweens, sequences, eases and the shortcuts the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only five eases exist here; DOTween offers many more.
    /// </summary>
    public enum Ease
    {
        Linear,
        OutQuad,
        InOutQuad,
        InBack,
        OutBack,
    }

    public class Tween
    {
        internal float duration;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal object id;
        // The object a shortcut animates; a tween whose target is destroyed is killed, as in safe mode.
        internal UnityEngine.Object target;
        internal Action onComplete;
        internal bool active = true;
        Action onStart;
        Action<float> apply;
        bool started;

        internal Tween(float duration, Action onStart, Action<float> apply)
        {
            this.duration = duration;
            this.onStart = onStart;
            this.apply = apply;
            DOTween.Add(this);
        }

        /// <summary>
        /// Moves to a time on the tween's own timeline; the start value is read on the first move.
        /// </summary>
        internal virtual void Goto(float time)
        {
            if(target != null && target.destroyed)
            {
                active = false;
                return;
            }
            if(!started)
            {
                started = true;
                onStart?.Invoke();
            }
            elapsed = Math.Min(time, duration);
            apply?.Invoke(duration > 0f ? Evaluate(ease, elapsed / duration) : 1f);
            if(elapsed >= duration && active)
            {
                active = false;
                onComplete?.Invoke();
            }
        }

        public void Kill()
        {
            active = false;
        }

        /// <summary>
        /// A yield that ends when the tween completes or is killed.
        /// </summary>
        public CustomYieldInstruction WaitForCompletion()
        {
            return new Completion(this);
        }

        static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch(ease)
            {
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InBack:
                    return t * t * ((s + 1f) * t - s);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                default:
                    return t;
            }
        }

        class Completion : CustomYieldInstruction
        {
            readonly Tween tween;

            public Completion(Tween tween)
            {
                this.tween = tween;
            }

            public override bool keepWaiting { get { return tween.active; } }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(float duration, Action onStart, Action<float> apply) : base(duration, onStart, apply)
        {
        }
    }

    /// <summary>
    /// Plays its tweens on one timeline; each child starts when the timeline reaches its place.
    /// </summary>
    public class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();

        internal Sequence() : base(0f, null, null)
        {
            ease = Ease.Linear;
        }

        public Sequence Insert(float atPosition, Tween tween)
        {
            DOTween.Remove(tween);
            children.Add(new KeyValuePair<float, Tween>(atPosition, tween));
            duration = Math.Max(duration, atPosition + tween.duration);
            return this;
        }

        public Sequence Append(Tween tween)
        {
            return Insert(duration, tween);
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Goto(float time)
        {
            foreach(var child in children)
            {
                if(time >= child.Key && child.Value.active)
                {
                    child.Value.Goto(time - child.Key);
                }
            }
            base.Goto(time);
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static Updater updater;

        public static Tweener To<T>(Func<T> getter, Action<T> setter, T endValue, float duration)
        {
            var startValue = default(T);
            return new Tweener(duration, () => startValue = getter(), t => setter((T)Lerp(startValue, endValue, t)));
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static void Kill(object targetOrId)
        {
            foreach(var tween in tweens.ToArray())
            {
                // Only the id is compared here; DOTween.Kill also kills tweens whose target is the
                // given object.
                if(Equals(tween.id, targetOrId))
                {
                    tween.Kill();
                }
            }
        }

        internal static void Add(Tween tween)
        {
            if(updater == null)
            {
                var gameObject = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
                updater = gameObject.AddComponent<Updater>();
            }
            tweens.Add(tween);
        }

        internal static void Remove(Tween tween)
        {
            tweens.Remove(tween);
        }

        static object Lerp(object from, object to, float t)
        {
            if(from is float)
            {
                return (float)from + ((float)to - (float)from) * t;
            }
            if(from is Vector2)
            {
                return (Vector2)from + ((Vector2)to - (Vector2)from) * t;
            }
            if(from is Vector3)
            {
                return (Vector3)from + ((Vector3)to - (Vector3)from) * t;
            }
            // Any type other than float, Vector2 or Vector3 is cast to Color and fails otherwise;
            // DOTween has typed To overloads for int, string and more.
            var a = (Color)from;
            var b = (Color)to;
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        /// <summary>
        /// Advances every playing tween once a frame.
        /// </summary>
        class Updater : MonoBehaviour
        {
            void Update()
            {
                foreach(var tween in tweens.ToArray())
                {
                    if(tween.active)
                    {
                        tween.Goto(tween.elapsed + Time.deltaTime);
                    }
                }
                tweens.RemoveAll(t => !t.active);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T SetId<T>(this T tween, object id) where T : Tween
        {
            tween.id = id;
            return tween;
        }

        public static T OnComplete<T>(this T tween, Action action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener Target(Component target, Tweener tween)
        {
            tween.target = target;
            return tween;
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return Target(target, DOTween.To(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration));
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return Target(target, DOTween.To(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return Target(target, DOTween.To(() => target.color, c => target.color = c, endValue, duration));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Target(target, DOTween.To(() => target.position, p => target.position = p, endValue, duration));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return Target(target, DOTween.To(() => target.localScale, s => target.localScale = s, Vector3.one * endValue, duration));
        }
    }
}
