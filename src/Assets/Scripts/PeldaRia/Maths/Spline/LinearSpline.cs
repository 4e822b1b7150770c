using System;
using System.Collections.Generic;

namespace PeldaRia.Maths.Spline
{
    /// <summary>
    /// Represents a piecewise linear function defined by control points sorted by x.
    /// Point with the same X and Y are allowed.
    /// </summary>
    public class LinearSpline
    {
        /// <summary>
        /// xs is kept in ascending order and stays index-aligned with ys. Every change touches both
        /// lists at the same index, and BinarySearch depends on the ordering.
        /// </summary>
        private List<double> xs;
        private List<double> ys;

        public LinearSpline()
        {
            xs = new List<double>();
            ys = new List<double>();
        }

        /// <summary>
        /// Gets the control point count.
        /// </summary>
        /// <value>The count.</value>
        public int Count => xs.Count;

        /// <summary>
        /// Clears and initializes the spline.
        /// </summary>
        public void Clear()
        {
            xs.Clear();
            ys.Clear();
        }

        /// <summary>
        /// Removes points between index and index+count-1 inclusive.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            xs.RemoveRange(index, count);
            ys.RemoveRange(index, count);
        }

        /// <summary>
        /// Adds a control point at x. If a point with the same x exists, its y is replaced.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public void AddPoint(double x, double y)
        {
            // Appending in increasing x skips the binary search and insert.
            if (Count == 0 || x > LastX)
            {
                xs.Add(x);
                ys.Add(y);
                return;
            }

            // The insertion point from Index keeps xs sorted. An equal x only replaces y, so
            // AddPoint never stores two points with the same x.
            var index = Index(x);
            if (index < Count && x == XAt(index))
            {
                ys[index] = y;
                return;
            }

            xs.Insert(index, x);
            ys.Insert(index, y);
        }

        /// <summary>
        /// Gets the index of the point at or immediately after x (or Count if there is none)
        /// </summary>
        /// <param name="x">The x-coordinate of the point</param>
        public int Index(double x)
        {
            var index = xs.BinarySearch(x);
            // When x is absent, BinarySearch returns the complement of the next larger index.
            // Example: xs {0, 10, 20} with x = 15 gives ~2, so the result is 2.
            if (index < 0) return ~index;
            return index;
        }

        /// <summary>
        /// Gets the index of the point at or immediately after x (or Count if there is none)
        /// given that the start index of the search is known. You can use this method for faster
        /// consecutive searches when the x parameters of the search are in increasing order.
        /// </summary>
        /// <param name="x">The x-coordinate of the point</param>
        /// <param name="start">The index from where to start searching</param>
        /// <returns></returns>
        public int Index(double x, int start)
        {
            // start must be in 0..Count-1; an empty spline throws here. The cost grows with the
            // distance from start to the result.
            if (x >= xs[start])
            {
                for (int i = start; i < xs.Count; i++)
                {
                    if (xs[i] >= x) return i;
                }
                return xs.Count;
            }
            else
            {
                // Walks left to the smallest index whose x is at or above the query.
                for (int i = start; i > 0; i--)
                {
                    if (x > xs[i - 1]) return i;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the x at the given position in the curve.
        /// </summary>
        /// <param name="index">The index in the curve</param>
        public double XAt(int index) => xs[index];

        /// <summary>
        /// Gets the y at the given position in the curve.
        /// </summary>
        /// <param name="index">The index in the curve</param>
        public double YAt(int index) => ys[index];

        /// <summary>
        /// Get the y at x, for x values within the interval ([First.X..Last.X]).
        /// If x is less that First.X, or greater than Last.X, the result is equal to the
        /// first or last defined y values, respectively.
        /// </summary>
        /// <param name="x">The x of interest</param>
        public double Y(double x)
        {
            // Needs at least one point. Index 0 covers x at or before FirstX, and Count covers x
            // past LastX.
            var index = Index(x);
            if (index == 0) return FirstY;
            if (index == Count) return LastY;
            // Example: points (0, 0) and (10, 20) with x = 5 give 10.
            return VTMath.Lerp(xs[index - 1], ys[index - 1], xs[index], ys[index], x);
        }

        /// <summary>
        /// Gets the delta x value for the continous function with discontinuities on points and 
        /// terrets. 
        /// </summary>
        /// <param name="x">The x of interest</param>
        public double DeltaX(double x)
        {
            var index = Index(x);
            // Outside the point range the result is zero or negative. Exactly on a point it is 0;
            // otherwise it is the width of the segment holding x.
            if (index == 0) return (x - FirstX);
            if (index == Count) return (LastX - x);
            if (xs[index] == x) return 0;
            return xs[index] - xs[index - 1]; ;
        }

        /// <summary>
        /// Gets the first x
        /// </summary>
        /// <value>The first control point Location</value>
        public double FirstX => xs[0];

        /// <summary>
        /// Gets the first y
        /// </summary>
        /// <value>The first control point Location</value>
        public double FirstY => ys[0];

        /// <summary>
        /// Gets the last x
        /// </summary>
        /// <value>The last control point Location</value>
        public double LastX => xs[Count - 1];

        /// <summary>
        /// Gets the last y
        /// </summary>
        /// <value>The last control point Location</value>
        public double LastY => ys[Count - 1];

        /// <summary>
        /// Gets the distance between first and last X.
        /// </summary>
        /// <value>The width.</value>
        public double Interval
        {
            get
            {
                // An empty spline reports 0 instead of reading a missing point.
                if (Count > 0) return LastX - FirstX;
                return 0;
            }
        }

        /// <summary>
        /// Gets the extrema in a given interval. The interval is clamped between First.X and Last.X
        /// </summary>
        /// <returns><c>true</c>, if the spline is not empty, <c>false</c> otherwise.</returns>
        /// <param name="x1">The interval's first bound</param>
        /// <param name="x2">The interval's second bound</param>
        /// <param name="min">The interval's minimum</param>
        /// <param name="max">The interval's maximum</param>
        public bool Extrema(double x1, double x2, out double min, out double max)
        {
            if (Count == 0)
            {
                min = max = Double.NaN;
                return false;
            }
            // Bounds are ordered so the index range below runs forward.
            if (x1 > x2)
            {
                var t = x1; x1 = x2; x2 = t;
            }
            x1 = VTMath.Clamp(x1, FirstX, LastX);
            x2 = VTMath.Clamp(x2, FirstX, LastX);
            // Points from indexMin up to indexMax - 1 lie at or after x1 and before x2. Between
            // them the function is linear, so the extrema are among these points and the two
            // interpolated bound values.
            int indexMin = VTMath.Clamp(Index(x1), 0, Count - 1);
            int indexMax = VTMath.Clamp(Index(x2), 0, Count - 1);
            var y = Y(x1);
            min = y;
            max = y;
            for (int i = indexMin; i < indexMax; ++i)
            {
                y = YAt(i);
                min = Math.Min(min, y);
                max = Math.Max(max, y);
            }

            y = Y(x2);
            min = Math.Min(min, y);
            max = Math.Max(max, y);

            return true;
        }

        /// <summary>
        /// Gets the average of the signal
        /// </summary>
        /// <returns>The average value</returns>
        /// <param name="x1">The interval's first bound</param>
        /// <param name="x2">The interval's second bound</param>
        public double Average(double x1, double x2)
        {
            // Fewer than two points, or a zero-width clamped interval, yield 0 rather than a
            // division by zero. Bound order is irrelevant because den uses Abs and Integrate
            // swaps.
            if (Count < 2) return 0;
            x1 = VTMath.Clamp(x1, FirstX, LastX);
            x2 = VTMath.Clamp(x2, FirstX, LastX);
            var den = Math.Abs(x2 - x1);
            if (den == 0) return 0;
            return Integrate(x1, x2) / den;
        }

        /// <summary>
        /// Gets the integration of the signal
        /// </summary>
        /// <returns>The integration</returns>
        /// <param name="x1">The lower bound limit</param>
        /// <param name="x2">The upper bound limit</param>
        public double Integrate(double x1, double x2)
        {
            if (Count < 2) return 0;
            if (x1 > x2)
            {
                var t = x1; x1 = x2; x2 = t;
            }
            x1 = VTMath.Clamp(x1, FirstX, LastX);
            x2 = VTMath.Clamp(x2, FirstX, LastX);
            if (x1 == x2) return 0;
            int index1 = VTMath.Clamp(Index(x1), 0, Count - 1);
            int index2 = VTMath.Clamp(Index(x2), 0, Count - 1);
            // Trapezoid rule. Start with the piece from x1 to the first point at or after it, add
            // whole segments up to index2, then remove the part past x2. Example: points (0, 0)
            // and (10, 10) over 2..8 give 96 - 36 = 60, halved to 30.
            var val = (Y(x1) + YAt(index1)) * (XAt(index1) - x1);
            for (int i = index1; i < index2; ++i)
            {
                val += (YAt(i) + YAt(i + 1)) * (XAt(i + 1) - XAt(i));
            }

            val -= (YAt(index2) + Y(x2)) * (XAt(index2) - x2);

            // The 0.5 of every trapezoid is applied once here.
            return 0.5 * val;
        }

        /// <summary>
        /// Gets the integration of the signal discarding segments longer
        /// than maxDeltaX
        /// </summary>
        /// <returns>The integration</returns>
        /// <param name="x1">The interval's first bound</param>
        /// <param name="x2">The interval's second bound</param>
        /// <param name="maxDeltaX">Delta x value that will be used for discrimination</param>
        /// <param name="interval">The computed interval</param>
        public double Integrate(double x1, double x2, double maxDeltaX, out double interval)
        {
            interval = 0;
            if (Count < 2) return 0;
            if (x1 > x2)
            {
                var t = x1; x1 = x2; x2 = t;
            }
            x1 = VTMath.Clamp(x1, FirstX, LastX);
            x2 = VTMath.Clamp(x2, FirstX, LastX);
            if (x1 == x2) return 0;
            int index1 = VTMath.Clamp(Index(x1), 0, Count - 1);
            int index2 = VTMath.Clamp(Index(x2), 0, Count - 1);
            double deltaX;
            double val = 0;
            // A partial piece counts only when the segment holding the bound is no wider than
            // maxDeltaX. index1 > 0 guarantees a previous point exists.
            if (index1 > 0 && XAt(index1) - XAt(index1 - 1) <= maxDeltaX)
            {
                deltaX = XAt(index1) - x1;
                val += (Y(x1) + YAt(index1)) * deltaX;
                interval += deltaX;
            }

            for (int i = index1; i < index2; ++i)
            {
                deltaX = XAt(i + 1) - XAt(i);
                if (deltaX <= maxDeltaX)
                {
                    val += (YAt(i) + YAt(i + 1)) * deltaX;
                    interval += deltaX;
                }
            }

            // Tests the same segment the loop tested last, so the overshoot past x2 is removed
            // from val and interval only when that segment was added.
            if (index2 > 0 && XAt(index2) - XAt(index2 - 1) <= maxDeltaX)
            {
                deltaX = XAt(index2) - x2;
                val -= (YAt(index2) + Y(x2)) * deltaX;
                interval -= deltaX;
            }

            return 0.5 * val;
        }

        /// <summary>
        /// Gets the interval with all zero values in the interval
        /// </summary>
        /// <param name="x1">The interval's first bound</param>
        /// <param name="x2">The interval's second bound</param>
        public double ZeroInterval(double x1, double x2)
        {
            if (Count < 2) return 0;
            if (x1 > x2)
            {
                var t = x1; x1 = x2; x2 = t;
            }
            x1 = VTMath.Clamp(x1, FirstX, LastX);
            x2 = VTMath.Clamp(x2, FirstX, LastX);
            if (x1 == x2) return 0;
            int index1 = VTMath.Clamp(Index(x1), 0, Count - 1);
            int index2 = VTMath.Clamp(Index(x2), 0, Count - 1);
            double val = 0;

            // Only spans whose two ends are exactly 0 count; a linear piece between two zeros is
            // zero throughout.
            if (Y(x1) == 0 && YAt(index1) == 0) val += XAt(index1) - x1;

            for (int i = index1; i < index2; ++i)
            {
                if (YAt(i) == 0 && YAt(i + 1) == 0)
                    val += XAt(i + 1) - XAt(i);
            }

            if (Y(x2) == 0 && YAt(index2) == 0) val -= XAt(index2) - x2;

            return val;
        }

        /// <summary>
        /// Gets the interval with all zero values in the interval
        /// </summary>
        /// <returns>The zero interval</returns>
        /// <param name="x1">The interval's first bound</param>
        /// <param name="x2">The interval's second bound</param>
        /// <param name="maxDeltaX">Delta x value that will be used for discrimination</param>
        public double ZeroInterval(double x1, double x2, double maxDeltaX)
        {
            if (Count < 2) return 0;
            if (x1 > x2)
            {
                var t = x1; x1 = x2; x2 = t;
            }
            x1 = VTMath.Clamp(x1, FirstX, LastX);
            x2 = VTMath.Clamp(x2, FirstX, LastX);
            if (x1 == x2) return 0;
            int index1 = VTMath.Clamp(Index(x1), 0, Count - 1);
            int index2 = VTMath.Clamp(Index(x2), 0, Count - 1);
            double deltaX;
            double val = 0;

            // Same as the unfiltered version, but segments wider than maxDeltaX are left out.
            if (index1 > 0 && XAt(index1) - XAt(index1 - 1) <= maxDeltaX && Y(x1) == 0 && YAt(index1) == 0) val += XAt(index1) - x1;

            for (int i = index1; i < index2; ++i)
            {
                deltaX = XAt(i + 1) - XAt(i);
                if (deltaX <= maxDeltaX && YAt(i) == 0 && YAt(i + 1) == 0)
                    val += deltaX;
            }

            if (index2 > 0 && XAt(index2) - XAt(index2 - 1) <= maxDeltaX && Y(x2) == 0 && YAt(index2) == 0) val -= XAt(index2) - x2;

            return val;
        }
    }
}
