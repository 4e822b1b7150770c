using System;
using System.Collections.Generic;

namespace PeldaRia.Maths.Spline
{
    /// <summary>
    /// Represents a piecewise linear curve of a given dimension, parametrized by t.
    /// Point with the same X and Y are allowed.
    /// </summary>
    public class LinearSplineCurve
    {
        /// <summary>
        /// One list per coordinate, each index-aligned with ts; ts is kept ascending for
        /// BinarySearch.
        /// </summary>
        private List<double>[] c;
        private List<double> ts;

        /// <summary>
        /// Every point array passed in must have at least Dimension elements; extra elements are
        /// ignored.
        /// </summary>
        public LinearSplineCurve(int dimension)
        {
            Dimension = dimension;
            c = new List<double>[dimension];
            for (int i = 0; i < dimension; ++i)
                c[i] = new List<double>();
            ts = new List<double>();
        }

        /// <summary>
        /// Gets the control point count.
        /// </summary>
        /// <value>The count.</value>
        public int Count => ts.Count;

        /// <summary>
        /// Gets the curve dimension
        /// </summary>
        /// <value>The curve dimension</value>
        public int Dimension { get; private set; }

        /// <summary>
        /// Clears and initializes the spline.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < Dimension; ++i)
                c[i].Clear();
            ts.Clear();
        }

        /// <summary>
        /// Adds a control point at t. If a point with the same t exists, its value is replaced.
        /// </summary>
        /// <param name="t">The t value</param>
        /// <param name="point">The point value</param>
        public void AddPoint(double t, double[] point)
        {
            // Appending in increasing t skips the binary search and insert.
            if (Count == 0 || t > LastT)
            {
                ts.Add(t);
                for (int i = 0; i < Dimension; ++i)
                {
                    c[i].Add(point[i]);
                }
                return;
            }

            var index = Index(t);
            // An equal t replaces the coordinates, so AddPoint never stores two points with the
            // same t.
            if (index < Count && t == TAt(index))
            {
                SetPointAt(index, point);
                return;
            }

            ts.Insert(index, t);
            for (int i = 0; i < Dimension; ++i)
            {
                c[i].Insert(index, point[i]);
            }
        }

        /// <summary>
        /// Sets the t value at index
        /// </summary>
        /// <param name="index">The point index</param>
        /// <param name="t">The t value at index</param>
        public void SetTAt(int index, double t)
        {
            // Writes t as given without reordering. The caller must keep ts ascending, or Index
            // and AddPoint will misplace points.
            ts[index] = t;
        }

        /// <summary>
        /// Sets the value of the point at index
        /// </summary>
        /// <param name="index">The point index</param>
        /// <param name="point">The point value</param>
        public void SetPointAt(int index, double[] point)
        {
            for (int i = 0; i < Dimension; ++i)
            {
                c[i][index] = point[i];
            }
        }

        /// <summary>
        /// Sets the value of the point at index
        /// </summary>
        /// <param name="index">The point index</param>
        /// <param name="dim">The coord dimension</param>
        /// <param name="value">The coord value</param>
        public void SetCoordAt(int index, int dim, double value)
        {
            c[dim][index] = value;
        }

        /// <summary>
        /// Gets the index of the point at or immediately after t (or Count if there is none)
        /// </summary>
        /// <param name="t">The t-coordinate of the point</param>
        public int Index(double t)
        {
            // When t is absent, BinarySearch returns the complement of the next larger index.
            // Example: ts {0, 10, 20} with t = 15 gives 2.
            var index = ts.BinarySearch(t);
            if (index < 0) return ~index;
            return index;
        }

        /// <summary>
        /// Gets the index of the point at or immediately after t (or Count if there is none)
        /// given that the start index of the search is known. You can use this method for faster
        /// consecutive searches when the t parameters of the search are in increasing order.
        /// </summary>
        /// <param name="t">The t-coordinate of the point</param>
        /// <param name="start">The index from where to start searching</param>
        /// <returns></returns>
        public int Index(double t, int start)
        {
            // start must be in 0..Count-1; an empty curve throws here. The scan is forward when t
            // is at or past ts[start], otherwise backward.
            if (t >= ts[start])
            {
                for (int i = start; i < ts.Count; i++)
                {
                    if (ts[i] >= t) return i;
                }
                return ts.Count;
            }
            else
            {
                for (int i = start; i > 0; i--)
                {
                    if (t > ts[i - 1]) return i;
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the T at the given position in the curve.
        /// </summary>
        /// <param name="index">The index in the curve</param>
        public double TAt(int index) => ts[index];

        /// <summary>
        /// Gets the point at the given position in the curve.
        /// </summary>
        /// <param name="index">The index in the curve</param>
        public double[] PointAt(int index)
        {
            // A new array on each call, so callers may change it without touching the curve.
            // FirstPoint and LastPoint share this.
            var result = new double[Dimension];
            for (int i = 0; i < Dimension; ++i)
            {
                result[i] = c[i][index];
            }

            return result;
        }

        /// <summary>
        /// Gets the coord at the given position in the curve.
        /// </summary>
        /// <param name="index">The index in the curve</param>
        /// <param name="dim">Th coord dimension</param>
        public double CoordAt(int index, int dim) => c[dim][index];

        /// <summary>
        /// Gets a point in the curve for a value of t within the interval ([First.X..Last.X]).
        /// If t is is less that First.T, or greater than Last.T, the result is equal to the
        /// first or last defined points, respectively.
        /// </summary>
        /// <param name="t">The t of interest</param>
        public double[] Point(double t)
        {
            // Needs at least one point. Values of t outside the range return the end point, with
            // no extrapolation.
            var index = Index(t);
            if (index == 0) return FirstPoint;
            if (index == Count) return LastPoint;
            // index - 1 and index bracket t, which is the segment Point(int, double) expects.
            return Point(index - 1, t);
        }

        /// <summary>
        /// Gets coord of a point in the curve for a value of t within the interval ([First.X..Last.X])
        ///  for a certain coord dim. If t is is less that First.T, or greater than Last.T, the result 
        /// is equal to the first or last defined coord, respectively.
        /// </summary>
        /// <param name="t">The t of interest</param>
        /// <param name="dim">The coord of interest</param>
        public double Coord(double t, int dim)
        {
            var index = Index(t);
            // Same clamping as Point, but for a single coordinate without allocating an array.
            if (index == 0) return CoordAt(0, dim);
            if (index == Count) return CoordAt(Count - 1, dim);
            return Coord(index - 1, t, dim);
        }

        /// <summary>
        /// Gets the t of the first point in the curve
        /// </summary>
        /// <value>The first point Location</value>
        public double FirstT => ts[0];

        /// <summary>
        /// Gets the first point in the curve
        /// </summary>
        /// <value>The first point Location</value>
        public double[] FirstPoint => PointAt(0);

        /// <summary>
        /// Gets coord of the first point in the curve for a certain coord dim
        /// </summary>
        /// <value>The first point Location</value>
        public double FirstCoord(int dim) => CoordAt(0, dim);

        /// <summary>
        /// Gets the t of the last point in the curve
        /// </summary>
        /// <value>The last point Location</value>
        public double LastT => ts[Count - 1];

        /// <summary>
        /// Gets the last point in the curve
        /// </summary>
        /// <value>The last point Location</value>
        public double[] LastPoint => PointAt(Count - 1);

        /// <summary>
        /// Gets coord of the last point in the curve for a certain coord dim
        /// </summary>
        /// <value>The last point Location</value>
        public double LastCoord(int dim) => CoordAt(Count - 1, dim);

        // point at i < t < i + 1
        private double[] Point(int i, double t)
        {
            var result = new double[Dimension];
            for (int j = 0; j < Dimension; ++j)
            {
                result[j] = Coord(i, t, j);
            }

            return result;
        }

        // point at i < t < i + 1
        private double Coord(int i, double t, int dim)
        {
            // Two points with equal t give the midpoint of their coordinates. Example: t 5 and 5
            // with values 2 and 8 give 5.
            return VTMath.Lerp(ts[i], c[dim][i], ts[i + 1], c[dim][i + 1], t);
        }
    }
}
