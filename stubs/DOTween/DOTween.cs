// Stand-in for Demigiant's DOTween: tweens that run over game time, stepped each frame by a hidden "[DOTween]"
// MonoBehaviour. A tween waits its delay, takes its start value from the getter, eases towards the end value over its
// duration (the EasingFunction curves), then calls OnComplete. A tween whose target object has been destroyed is killed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// All tweens sit in one static list that a hidden component steps each frame. Once its delay
    /// has passed, a tween reads its start value through its getter and writes eased values through
    /// its setter. When it reaches its end, or is killed with complete, it is set to its end value,
    /// calls OnComplete and is removed.
    /// </summary>
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        /// <summary>
        /// The list ends without DOTween's Flash, InFlash, OutFlash and InOutFlash eases or its
        /// internal values, so code naming them does not compile against this stub.
        /// </summary>
        InBounce, OutBounce, InOutBounce
    }

    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        internal float duration;
        internal float delay;
        internal float elapsed;
        internal Ease ease = Ease.Unset;
        internal bool started;
        internal Func<double, double> curve;

        public object target { get; internal set; }
        public TweenCallback onComplete;

        public bool active { get; internal set; } = true;

        internal abstract void Begin();
        internal abstract void Apply(float t);

        void EnsureStarted()
        {
            if (started) return;
            started = true;
            var e = ease == Ease.Unset ? DOTween.defaultEaseType : ease;
            curve = EasingFunction.Curve(e == Ease.Linear || e == Ease.Unset ? EasingFunction.Ease.Linear : Enum.Parse<EasingFunction.Ease>("Ease" + e));
            Begin();
        }

        // Advances the tween; true when it has finished.
        internal bool Step(float dt)
        {
            elapsed += dt;
            if (elapsed < delay) return false;
            EnsureStarted();
            float t = duration <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
            Apply((float)curve(t));
            return t >= 1f;
        }

        internal void Finish()
        {
            EnsureStarted();
            Apply(1f);
        }
    }

    public sealed class Tweener : Tween
    {
        readonly Action begin;
        readonly Action<float> apply;

        internal Tweener(Action begin, Action<float> apply, float duration)
        {
            this.begin = begin;
            this.apply = apply;
            this.duration = duration;
        }

        internal override void Begin() => begin();
        internal override void Apply(float t) => apply(t);
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        public static Ease defaultEaseType = Ease.OutQuad;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0f;
            return Add(new Tweener(() => start = getter(), t => setter(start + (endValue - start) * t), duration));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            var start = Vector3.zero;
            return Add(new Tweener(() => start = getter(), t => setter(Vector3.LerpUnclamped(start, endValue, t)), duration));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            var start = Color.clear;
            return Add(new Tweener(() => start = getter(), t => setter(new Color(
                start.r + (endValue.r - start.r) * t, start.g + (endValue.g - start.g) * t,
                start.b + (endValue.b - start.b) * t, start.a + (endValue.a - start.a) * t)), duration));
        }

        // Kills the tweens of the target; with complete, they jump to their end (and call OnComplete) first.
        public static int Kill(object target, bool complete = false) => KillWhere(t => Equals(t.target, target), complete);

        public static int KillAll(bool complete = false) => KillWhere(t => true, complete);

        static int KillWhere(Func<Tween, bool> match, bool complete)
        {
            var killed = tweens.Where(match).ToList();
            foreach (var t in killed) Kill(t, complete);
            return killed.Count;
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (!t.active) return;
            t.active = false;
            tweens.Remove(t);
            if (!complete) return;
            t.Finish();
            t.onComplete?.Invoke();
        }

        static Tweener Add(Tweener t)
        {
            if (runner == null)
            {
                // The runner object is created with the first tween and hidden from the hierarchy,
                // whereas DOTween's own [DOTween] object is visible there under DontDestroyOnLoad.
                var go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideAndDontSave };
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(t);
            return t;
        }

        internal static void Update(float dt)
        {
            foreach (var t in tweens.ToList())
            {
                if (!t.active) continue;
                if (t.target is UnityEngine.Object o && !o)
                {
                    t.active = false;
                    tweens.Remove(t);
                    continue;
                }
                try
                {
                    if (t.Step(dt)) Kill(t, true);
                }
                catch (Exception e)
                {
                    t.active = false;
                    tweens.Remove(t);
                    Debug.LogException(e);
                }
            }
        }
    }

    sealed class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => DOTween.Kill(t, complete);
        public static void Complete(this Tween t) => DOTween.Kill(t, true);
        public static bool IsActive(this Tween t) => t != null && t.active;
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => DOTween.To(() => target.position, v => target.position = v, endValue, duration).SetTarget(target);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => DOTween.To(() => target.localPosition, v => target.localPosition = v, endValue, duration).SetTarget(target);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration).SetTarget(target);

        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOColor(this Material target, Color endValue, float duration)
            => DOTween.To(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);

        public static Tweener DOFade(this Material target, float endValue, float duration)
            => DOTween.To(() => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration).SetTarget(target);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
