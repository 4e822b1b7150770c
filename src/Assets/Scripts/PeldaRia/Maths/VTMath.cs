/*
 * Numeric helpers used by the spline and trajectory code: clamping, range tests, linear and
 * smoothstep interpolation with their inverses, and rounding to a step, mostly as matching double
 * and float overloads.
 */
using System;
using UnityEngine;

namespace PeldaRia.Maths
{
    public static class VTMath
    {
        public const double Deg2Rad = Math.PI / 180.0;
        public const double Rad2Deg = 180.0 / Math.PI;

        /// <summary>
        /// The lower bound is tested first, so when min is greater than max the result is min, for
        /// example Clamp(5, 10, 0) returns 10.
        /// </summary>
        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        /// <summary>
        /// Declared as an extension, so a double can also be clamped with value.Clamp(min, max).
        /// </summary>
        public static double Clamp(this double value, double min, double max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }
        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }


        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static double Clamp01(double value) => Clamp(value, 0f, 1f);

        public static bool InBounds(double value, double min, double max) => value >= min && value <= max;

        public static bool InBounds(int value, int min, int max) => value >= min && value <= max;
        
        /// <summary>
        /// Evaluates the line through (x1, y1) and (x2, y2) at x without clamping, so x outside
        /// [x1, x2] extrapolates: (0, 10) and (10, 20) at x = 15 give 25. Coincident x1 and x2
        /// return the midpoint of y1 and y2 instead of dividing by zero.
        /// </summary>
        public static double Lerp(double x1, double y1, double x2, double y2, double x)
        {
            var t = x1 == x2 ? 0.5f : InverseLerp(x1, x2, x);
            return Lerp(y1, y2, t);
        }

        public static float Lerp(float x1, float y1, float x2, float y2, float x)
        {
            var t = x1 == x2 ? 0.5f : InverseLerp(x1, x2, x);
            return Lerp(y1, y2, t);
        }

        public static double Lerp(double a, double b, double t) => (1.0 - t) * a + t * b;

        public static float Lerp(float a, float b, float t) => (1f - t) * a + t * b;

        /// <summary>
        /// Returns 0 when a equals b, so a zero-width range maps every value to a.
        /// </summary>
        public static double InverseLerp(double a, double b, double value) => a != b ? (value - a) / (b - a) : 0.0;

        public static float InverseLerp(float a, float b, float value) => a != b ? (value - a) / (b - a) : 0.0f;

        /// <summary>
        /// The cubic 3x² - 2x³ gives 0 at 0, 0.5 at 0.5 and 1 at 1, with zero slope at both ends.
        /// The input is not clamped.
        /// </summary>
        public static double SmoothStep(double x) => x * x * (3.0 - 2.0 * x);

        public static double SmoothStep(double a, double b, double t) => Lerp(a, b, SmoothStep(t));

        public static double InverseSmoothStep(double a, double b, double value) => InverseSmoothStep(InverseLerp(a, b, value));

        /// <summary>
        /// Inverts SmoothStep on [0, 1] through the trigonometric root of the cubic. For x = 0: 1 -
        /// 0 = 1, asin(1) / 3 = π/6, sin gives 0.5, and the result is 0. Inputs outside [0, 1] make
        /// Asin return NaN.
        /// </summary>
        public static double InverseSmoothStep(double x)
        {
            x = 1.0 - 2.0 * x;
            return 0.5 - Math.Sin(Math.Asin(x) / 3.0);
        }

        public static double SmoothStepDerivative(double x) => 6.0 * x * (1.0 - x);

        /// <summary>
        /// Derivative of SmoothStep(a, b, t) with respect to t, which is SmoothStepDerivative(t)
        /// scaled by (b - a).
        /// </summary>
        public static double SmoothStepDerivative(double a, double b, double t) => 6 * t * (b - a) * (1 - t);

        /// <summary>
        /// Rounds to the nearest multiple of step. Math.Round sends halves to even, so Round(7.5,
        /// 5) and Round(12.5, 5) both give 10. A step of 0 yields NaN.
        /// </summary>
        public static double Round(double value, double step) => step * Math.Round(value / step);

        public static float Round(float value, float step) => step * Mathf.Round(value / step);

        public static double Floor(double value, double step) => step * Math.Floor(value / step);

        public static float Floor(float value, float step) => step * Mathf.Floor(value / step);

        public static double Ceil(double value, double step) => step * Math.Ceiling(value / step);

        public static float Ceil(float value, float step) => step * Mathf.Ceil(value / step);
    }
}
