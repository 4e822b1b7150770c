using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sydenor.Backend.Training.Timer;

namespace Sydenor.Backend.Training.Sample
{
    /// <summary>
    /// Adds normalized power, TSS, peak power and work to the base statistics; assumes one sample
    /// per second.
    /// </summary>
    public class ActivityPowerBuffer : ActivityValuesBuffer
    {
        public const int NormalizedPowerWindow = 30;

        private double[] npBuffer;
        private int npBufferIndex;
        private int npAddedCount;

        private double npSum;
        private int npCount;

        #region Constructors

        public ActivityPowerBuffer() : base()
        {
            Init();
        }

        /// <summary>
        /// Prefilled NaN samples go only to the base list, not into the NP window.
        /// </summary>
        public ActivityPowerBuffer(int invalidCount) : base(invalidCount)
        {
            Init();
        }

        private void Init()
        {
            npBuffer = new double[NormalizedPowerWindow];
            npBufferIndex = 0;
        }

        #endregion

        /// <summary>
        /// Rolling average is used to smooth the linear power samples, so that it represents effective training load.
        /// 30s window average of power (samples have 1hz)
        /// The avg power is raised to the 4th power and taken the average again of the result
        /// The 4th root is calculated (this is NP)
        /// </summary>
        public double GetNormalizedPower()
        {
            // NaN until 30 samples have been added.
            if (npCount == 0)
            {
                return double.NaN;
            }

            return Math.Pow(npSum / npCount, 0.25f);
        }

        public double GetTrainingStressScore(double ftp)
        {
            double intensityFactor = GetIntesityFactor(ftp);
            // TSS = seconds × IF² × 100 / 3600, and Count includes NaN samples. E.g. an hour at IF
            // 0.8 gives 64.
            return Count * intensityFactor * intensityFactor / 36f;
        }

        public double GetIntesityFactor(double ftp)
        {
            // NaN when FTP is not positive or NP is not yet available.
            if (ftp > 0)
            {
                return GetNormalizedPower() / ftp;
            }

            return double.NaN;
        }

        /// <summary>
        /// Returns the peak power value for the given TimeSpan.
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        public double GetPeakPower(TimeSpan interval)
        {
            // NaN values count as 0 and the window spans the interval in samples. E.g. 100, 200,
            // 300 over 2 s gives window sums 300 and 500, so 250.
            if (Samples.Count < interval.TotalSeconds)
            {
                return double.NaN;
            }

            double sum = 0;
            double peak = 0;
            Queue<double> window = new Queue<double>();
            foreach (double value in Samples)
            {
                double powerValue = double.IsNaN(value) ? 0 : value;

                if (window.Count >= interval.TotalSeconds)
                {
                    sum += powerValue;
                    sum -= window.Dequeue();
                    window.Enqueue(powerValue);
                    peak = Math.Max(peak, sum);
                }
                else
                {
                    sum += powerValue;
                    window.Enqueue(powerValue);
                    // While filling, peak follows the sum, so the first full window is the
                    // starting peak.
                    peak = sum;
                }
            }

            return peak / window.Count;
        }

        public double GetWork()
        {
            // NOTE: Averaging works only if power samples are recorded every second!
            if (double.IsNaN(Average))
            {
                return 0.0;
            }

            // Sum of valid samples, i.e. joules at 1 Hz; 0 with no valid samples.
            return Average * ValidCount;
        }

        public override void Add(double value)
        {
            // Base first, so Samples and the stats already include the value.
            base.Add(value);
            npBuffer[npBufferIndex] = value;
            npBufferIndex = (npBufferIndex + 1) % npBuffer.Length;
            npAddedCount++;

            // From the 30th sample on, each new sample closes a 30-sample rolling window whose
            // mean, skipping NaN, is raised to the 4th power and summed. A window of only NaN adds
            // nothing.
            if (npAddedCount >= npBuffer.Length)
            {
                // At this point we saved an entier power window (samples/second)
                double average = 0;
                int avgCount = 0;
                for (int i = 0; i < npBuffer.Length; i++)
                {
                    if (!double.IsNaN(npBuffer[i]))
                    {
                        average += npBuffer[i];
                        avgCount++;
                    }
                }

                if (avgCount > 0)
                {
                    double value30s = average / avgCount;
                    npSum += Math.Pow(value30s, 4);
                    npCount++;
                }
            }
        }
    }
}
