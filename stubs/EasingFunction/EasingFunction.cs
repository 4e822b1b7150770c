// Stand-in for the no-namespace EasingFunction helper: the usual easing curves (Penner / easings.net shapes),
// each mapping a progress value in [0, 1] from start to end. Graphics2DUtils and the DOTween stand-in use it.
using System;

public static class EasingFunction
{
    public enum Ease
    {
        Linear,
        Spring,
        EaseInQuad, EaseOutQuad, EaseInOutQuad,
        EaseInCubic, EaseOutCubic, EaseInOutCubic,
        EaseInQuart, EaseOutQuart, EaseInOutQuart,
        EaseInQuint, EaseOutQuint, EaseInOutQuint,
        EaseInSine, EaseOutSine, EaseInOutSine,
        EaseInExpo, EaseOutExpo, EaseInOutExpo,
        EaseInCirc, EaseOutCirc, EaseInOutCirc,
        EaseInBounce, EaseOutBounce, EaseInOutBounce,
        EaseInBack, EaseOutBack, EaseInOutBack,
        EaseInElastic, EaseOutElastic, EaseInOutElastic
    }

    public delegate float Function(float start, float end, float value);

    public static Function GetEasingFunction(Ease ease)
    {
        Func<double, double> f = Curve(ease);
        return (start, end, value) => start + (end - start) * (float)f(value);
    }

    // The normalized curve of an ease: f(0) = 0, f(1) = 1.
    internal static Func<double, double> Curve(Ease ease)
    {
        switch (ease)
        {
            case Ease.Linear: return t => t;
            case Ease.Spring: return Spring;
            case Ease.EaseInQuad: return t => In(t, 2);
            case Ease.EaseOutQuad: return t => Out(t, 2);
            case Ease.EaseInOutQuad: return t => InOut(t, 2);
            case Ease.EaseInCubic: return t => In(t, 3);
            case Ease.EaseOutCubic: return t => Out(t, 3);
            case Ease.EaseInOutCubic: return t => InOut(t, 3);
            case Ease.EaseInQuart: return t => In(t, 4);
            case Ease.EaseOutQuart: return t => Out(t, 4);
            case Ease.EaseInOutQuart: return t => InOut(t, 4);
            case Ease.EaseInQuint: return t => In(t, 5);
            case Ease.EaseOutQuint: return t => Out(t, 5);
            case Ease.EaseInOutQuint: return t => InOut(t, 5);
            case Ease.EaseInSine: return t => 1 - Math.Cos(t * Math.PI / 2);
            case Ease.EaseOutSine: return t => Math.Sin(t * Math.PI / 2);
            case Ease.EaseInOutSine: return t => -(Math.Cos(Math.PI * t) - 1) / 2;
            // The expo curves here snap to exactly 0 at t <= 0 and to 1 at t >= 1. The public
            // EasingFunction computes 2^(10(t - 1)) and 1 - 2^(-10t) with no such cases. So its
            // EaseInExpo yields start plus about 0.001 of the span at t = 0, and its EaseOutExpo
            // falls short of end by as much at t = 1.
            case Ease.EaseInExpo: return t => t <= 0 ? 0 : Math.Pow(2, 10 * t - 10);
            case Ease.EaseOutExpo: return t => t >= 1 ? 1 : 1 - Math.Pow(2, -10 * t);
            case Ease.EaseInOutExpo:
                return t => t <= 0 ? 0 : t >= 1 ? 1 : t < 0.5 ? Math.Pow(2, 20 * t - 10) / 2 : (2 - Math.Pow(2, -20 * t + 10)) / 2;
            // The Math.Max(0, ...) guards keep the circ curves finite for t past [0, 1], where the
            // public class takes square roots of negative numbers and gives NaN.
            case Ease.EaseInCirc: return t => 1 - Math.Sqrt(Math.Max(0, 1 - t * t));
            case Ease.EaseOutCirc: return t => Math.Sqrt(Math.Max(0, 1 - (t - 1) * (t - 1)));
            case Ease.EaseInOutCirc:
                return t => t < 0.5
                    ? (1 - Math.Sqrt(Math.Max(0, 1 - 4 * t * t))) / 2
                    : (Math.Sqrt(Math.Max(0, 1 - Math.Pow(-2 * t + 2, 2))) + 1) / 2;
            case Ease.EaseInBounce: return t => 1 - BounceOut(1 - t);
            case Ease.EaseOutBounce: return BounceOut;
            case Ease.EaseInOutBounce: return t => t < 0.5 ? (1 - BounceOut(1 - 2 * t)) / 2 : (1 + BounceOut(2 * t - 1)) / 2;
            case Ease.EaseInBack: return t => BackC3 * t * t * t - BackC1 * t * t;
            case Ease.EaseOutBack: return t => 1 + BackC3 * Math.Pow(t - 1, 3) + BackC1 * Math.Pow(t - 1, 2);
            case Ease.EaseInOutBack:
                return t => t < 0.5
                    ? Math.Pow(2 * t, 2) * ((BackC2 + 1) * 2 * t - BackC2) / 2
                    : (Math.Pow(2 * t - 2, 2) * ((BackC2 + 1) * (2 * t - 2) + BackC2) + 2) / 2;
            case Ease.EaseInElastic:
                return t => t <= 0 ? 0 : t >= 1 ? 1 : -Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * ElasticC4);
            case Ease.EaseOutElastic:
                return t => t <= 0 ? 0 : t >= 1 ? 1 : Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * ElasticC4) + 1;
            case Ease.EaseInOutElastic:
                return t => t <= 0 ? 0 : t >= 1 ? 1 : t < 0.5
                    ? -(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * ElasticC5)) / 2
                    : Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * ElasticC5) / 2 + 1;
            default: throw new ArgumentOutOfRangeException(nameof(ease), ease, null);
        }
    }

    const double BackC1 = 1.70158;
    const double BackC2 = BackC1 * 1.525;
    const double BackC3 = BackC1 + 1;
    const double ElasticC4 = 2 * Math.PI / 3;
    const double ElasticC5 = 2 * Math.PI / 4.5;

    static double In(double t, int p) => Math.Pow(t, p);
    static double Out(double t, int p) => 1 - Math.Pow(1 - t, p);
    static double InOut(double t, int p) => t < 0.5 ? Math.Pow(2, p - 1) * Math.Pow(t, p) : 1 - Math.Pow(-2 * t + 2, p) / 2;

    static double BounceOut(double t)
    {
        const double n = 7.5625, d = 2.75;
        if (t < 1 / d) return n * t * t;
        if (t < 2 / d) { t -= 1.5 / d; return n * t * t + 0.75; }
        if (t < 2.5 / d) { t -= 2.25 / d; return n * t * t + 0.9375; }
        t -= 2.625 / d;
        return n * t * t + 0.984375;
    }

    // Overshoots the end and settles on it with a damped wobble.
    static double Spring(double t)
    {
        t = Math.Clamp(t, 0, 1);
        return (Math.Sin(t * Math.PI * (0.2 + 2.5 * t * t * t)) * Math.Pow(1 - t, 2.2) + t) * (1 + 1.2 * (1 - t));
    }
}
