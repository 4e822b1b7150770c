using System;
using System.Diagnostics;

namespace PeldaRia.Utils.Clocks
{
    /// <summary>
    /// Clock that uses <see cref="System.Diagnostics.Stopwatch"/> for implementation.
    /// </summary>
    public class ClockDefault : IClock
    {
        /// <summary>
        /// The platform timer's ticks per second and its resolution, read once for the type.
        /// </summary>
        public static readonly long Frequency = Stopwatch.Frequency;

        public static readonly bool IsHighResolution = Stopwatch.IsHighResolution;

        private readonly Stopwatch Stopwatch;

        public ClockDefault()
        {
            // Timing starts at construction, so Now is the time elapsed since this instance was
            // created, not wall-clock time.
            Stopwatch = Stopwatch.StartNew();
        }

        public TimeSpan Now
        {
            get { return Stopwatch.Elapsed; }
        }
    } // class ClockDefault
} // namespace PeldaRia.Utils.Clocks
