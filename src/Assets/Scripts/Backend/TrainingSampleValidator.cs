using System;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend
{
    /// <summary>
    /// A sample is valid when it is a number and is not older than <see cref="MaxSampleAge"/>.
    /// </summary>
    public static class TrainingSampleValidator
    {
        public static readonly TimeSpan MaxSampleAge = TimeSpan.FromSeconds(5);

        public static bool IsValid(this TrainingSample sample)
        {
            return IsValid(sample, Clock.Now);
        }

        public static bool IsValid(this TrainingSample sample, TimeSpan now)
        {
            return !double.IsNaN(sample.Value) && !double.IsInfinity(sample.Value) &&
                   now - sample.Timestamp <= MaxSampleAge;
        }
    }
}
