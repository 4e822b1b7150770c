/*
 * Time-based value animations: each records Time.time when constructed. Every GetValue call turns
 * the elapsed time into a parameter from 0 to 1 and blends a start value toward a target with it.
 * The Color, float, Vector2 and Vector3 variants apply the curve delegate per component, while
 * QuaternionAnimation uses Quaternion.Lerp and can be retargeted mid-flight. Callers poll
 * GetValue, cast the boxed result and check IsFinished; nothing here advances on its own.
 */
using System;
using UnityEngine;

namespace PeldaRia.UI.Animations
{
    public abstract class BaseAnimation
    {
        /// <summary>
        /// Matches the signature of Mathf.SmoothStep and Mathf.Lerp, so either can be passed as the
        /// curve.
        /// </summary>
        public delegate float Interpolate(float a, float b, float t);

        public const float DefaultDuration = 0.3f;

        protected float startTime;
        protected float duration;
        /// <summary>
        /// Only stored and exposed through Completed; nothing in these classes invokes it.
        /// </summary>
        protected Action completed;
        protected Interpolate curve;

        public abstract object GetValue();

        protected BaseAnimation(float duration = DefaultDuration, Action completed = null, Interpolate curve = null)
        {
            startTime = Time.time;
            this.duration = duration;
            this.completed = completed;
            // Without a curve, the animation eases in and out through Mathf.SmoothStep.
            this.curve = curve ?? Mathf.SmoothStep;
        }

        /// <summary>
        /// Becomes negative once the animation has run past its duration.
        /// </summary>
        public float RemainingTime
        {
            get
            {
                return duration - (Time.time - startTime);
            }
        }

        public Action Completed
        {
            get
            {
                return completed;
            }
        }

        public bool IsFinished
        {
            get
            {
                // The comparison is strict, so at exactly startTime + duration this is still false
                // although GetParameter already returns 1.
                return Time.time > startTime + duration;
            }
        }

        /// <summary>
        /// Elapsed fraction of the duration, clamped to [0, 1]: duration 0.3 started at 10.0 gives
        /// 0.5 at Time.time 10.15. A zero or negative duration returns 1, so the value jumps
        /// straight to the target.
        /// </summary>
        protected float GetParameter()
        {
            if (duration <= 0f)
            {
                return 1f;
            }
            return Mathf.Clamp01((Time.time - startTime) / duration);
        }
    }

    public class ColorAnimation : BaseAnimation
    {
        protected Color startValue;
        protected Color targetValue;

        public ColorAnimation(Color startValue, Color targetValue, float duration = DefaultDuration, Action completed = null, Interpolate curve = null)
            : base(duration, completed, curve)
        {
            this.startValue = startValue;
            this.targetValue = targetValue;
        }

        public override object GetValue()
        {
            var t = GetParameter();
            var r = curve(startValue.r, targetValue.r, t);
            var g = curve(startValue.g, targetValue.g, t);
            var b = curve(startValue.b, targetValue.b, t);
            var a = curve(startValue.a, targetValue.a, t);

            return new Color(r, g, b, a);
        }
    }

    public class FloatAnimation : BaseAnimation
    {
        protected float startValue;
        protected float targetValue;

        public FloatAnimation(float startValue, float targetValue, float duration = DefaultDuration, Action completed = null, Interpolate curve = null)
            : base(duration, completed, curve)
        {
            this.startValue = startValue;
            this.targetValue = targetValue;
        }

        public override object GetValue()
        {
            var t = GetParameter();
            var r = curve(startValue, targetValue, t);
            return r;
        }
    }

    public class QuaternionAnimation : BaseAnimation
    {
        protected Quaternion startValue;
        protected Quaternion targetValue;

        public QuaternionAnimation(Quaternion startValue, Quaternion targetValue, float duration = DefaultDuration, Action completed = null, Interpolate curve = null)
            : base(duration, completed, curve)
        {
            this.startValue = startValue;
            this.targetValue = targetValue;
        }

        /// <summary>
        /// Retargets without a jump: the current value becomes the new start and the remaining time
        /// becomes the new duration, so 0.1 s into a 0.3 s animation leaves 0.2 s to reach the new
        /// target. GetValue and RemainingTime must be read before startTime is reset. If the
        /// animation had already finished, the remaining time is not positive and the new target is
        /// reached at once.
        /// </summary>
        public void UpdateTargetValue(Quaternion newTrargetValue)
        {
            this.startValue = (Quaternion)GetValue();
            this.duration = RemainingTime;
            this.startTime = UnityEngine.Time.time;
            this.targetValue = newTrargetValue;
        }

        public override object GetValue()
        {
            var t = GetParameter();
            // Uses Quaternion.Lerp directly, so the curve delegate has no effect on this
            // animation.
            var r = Quaternion.Lerp(startValue, targetValue, t);

            return r;
        }
    }

    public class Vector2Animation : BaseAnimation
    {
        protected Vector2 startValue;
        protected Vector2 targetValue;

        public Vector2Animation(Vector2 startValue, Vector2 targetValue, float duration = DefaultDuration, Action completed = null, Interpolate curve = null)
            : base(duration, completed, curve)
        {
            this.startValue = startValue;
            this.targetValue = targetValue;
        }

        public override object GetValue()
        {
            var t = GetParameter();
            var x = curve(startValue.x, targetValue.x, t);
            var y = curve(startValue.y, targetValue.y, t);
            return new Vector2(x, y);
        }
    }

    public class Vector3Animation : BaseAnimation
    {
        protected Vector3 startValue;
        protected Vector3 targetValue;

        public Vector3Animation(Vector3 startValue, Vector3 targetValue, float duration = DefaultDuration, Action completed = null, Interpolate curve = null)
            : base(duration, completed, curve)
        {
            this.startValue = startValue;
            this.targetValue = targetValue;
        }

        public override object GetValue()
        {
            var t = GetParameter();
            var x = curve(startValue.x, targetValue.x, t);
            var y = curve(startValue.y, targetValue.y, t);
            var z = curve(startValue.z, targetValue.z, t);

            return new Vector3(x, y, z);
        }
    }
}
