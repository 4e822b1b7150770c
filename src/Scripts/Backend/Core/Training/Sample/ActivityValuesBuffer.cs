/*
 * Records a series of samples and keeps a running minimum, maximum and average over those that are
 * not NaN. NaN entries stay in Samples as placeholders and are tallied in InvalidCount, so Count
 * includes them and ValidCount excludes them. GetValue reads between two neighbouring samples by
 * fractional time, treating index i as time i. GetLastValid finds the newest non-NaN entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Maths;

namespace Sydenor.Backend.Training.Sample
{
    public class ActivityValuesBuffer
    {
        /// <summary>
        /// Sum of valid samples only; Average divides it by ValidCount.
        /// </summary>
        protected double sum;

        #region Properties

        public List<double> Samples { get; private set; }
        public int InvalidCount { get; private set; }

        /// <summary>
        /// Current minimum recorded value
        /// </summary>
        public double Minimum { get; private set; }

        /// <summary>
        /// Current maximum recorded value
        /// </summary>
        public double Maximum { get; private set; }

        /// <summary>
        /// Current average recorded value
        /// </summary>
        public double Average { get; private set; }

        /// <summary>
        /// Total samples count
        /// </summary>
        public int Count => Samples.Count;

        /// <summary>
        /// Valid samples count
        /// </summary>
        public int ValidCount => Count - InvalidCount;
        #endregion

        public double ValueAt(int index)
        {
            return Samples[index];
        }

        public double Value(double time)
        {
            return GetValue(Samples, time);
        }

        #region Constructors
        public ActivityValuesBuffer() : base()
        {
            Samples = new List<double>();
            InvalidCount = 0;

            Minimum = double.NaN;
            Maximum = double.NaN;
            Average = double.NaN;
        }

        /// <summary>
        /// Pre-fills the given number of NaN samples, counted as invalid, so the first added sample
        /// lands at that index.
        /// </summary>
        public ActivityValuesBuffer(int invalidCount) : this()
        {
            InvalidCount = invalidCount;

            for (int i = 0; i < invalidCount; i++)
            {
                Samples.Add(double.NaN);
            }
        }
        #endregion

        #region Methods
        public virtual void Add(double value)
        {
            Samples.Add(value);

            // Ignore not a number values to compute statistics
            if (double.IsNaN(value))
            {
                InvalidCount++;
                return;
            }

            sum += value;

            // The first valid sample sets both extremes directly, because Math.Min and Math.Max
            // with the starting NaN would return NaN.
            if (ValidCount > 1)
            {
                Minimum = Math.Min(value, Minimum);
                Maximum = Math.Max(value, Maximum);
            }
            else
            {
                Minimum = Maximum = value;
            }
            Average = sum / ValidCount;
        }

        /// <summary>
        /// Return samples list value with rounded down linear interpolation of time (seconds).
        /// </summary>
        /// <param name="samples"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public static double GetValue(List<double> samples, double time)
        {
            // Time 2.3 gives index 3 and blends samples 2 and 3 with weight 0.3. A whole time such
            // as 2 gives index 2 with weight 1, which is sample 2 itself.
            int index = (int)Math.Ceiling(time);
            // Times at or below 0 return the first sample; an empty list throws here.
            if (index <= 0)
            {
                return samples[0];
            }

            // Times at or past the last index return the last sample, even if it is NaN.
            if (index >= samples.Count)
            {
                return samples[samples.Count - 1];
            }

            double value1 = samples[index - 1];
            double value2 = samples[index];

            // A NaN neighbour is skipped by returning the other one, which is NaN only if both
            // are.
            if (double.IsNaN(value1))
            {
                return value2;
            }

            if (double.IsNaN(value2))
            {
                return value1;
            }

            double timeCoef = time - (index - 1);

            return VTMath.Lerp(value1, value2, timeCoef);
        }

        /// <summary>
        /// Returns last defined value from provided values buffer
        /// </summary>
        /// <returns></returns>
        public static double GetLastValid(List<double> samples)
        {
            // Returns NaN for a null list, an empty one, or one holding only NaN.
            if (samples == null)
            {
                return double.NaN;
            }

            for (int i = samples.Count - 1; i >= 0; i--)
            {
                double value = samples[i];
                if (!double.IsNaN(value))
                {
                    return value;
                }
            }

            return double.NaN;
        }
        #endregion
    }
}
