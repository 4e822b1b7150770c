namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// Computes revolutions per second from consecutive <see cref="Revolution"/> values, handling the rollover of both counters.
    /// When no new revolution event comes for <see cref="StoppedAfterRepeats"/> values, the frequency drops to zero.
    /// </summary>
    public class Frequency
    {
        /// <summary>
        /// Same event time repeated for ~3 s (at 4 Hz message rate) means stopped.
        /// </summary>
        private const int StoppedAfterRepeats = 12;

        private readonly int maxCount;
        private readonly int maxTime;
        private readonly double timeResolution;

        private Revolution? last;
        private int repeats;

        /// <summary>
        /// Revolutions per second, <see cref="double.NaN"/> if not known yet.
        /// </summary>
        public double Value { get; private set; } = double.NaN;

        public Frequency(int maxCount, int maxTime, double timeResolution)
        {
            this.maxCount = maxCount;
            this.maxTime = maxTime;
            this.timeResolution = timeResolution;
        }

        public void AddNew(Revolution revolution)
        {
            if (!last.HasValue)
            {
                last = revolution;
                return;
            }

            var previous = last.Value;
            last = revolution;

            var time = Delta(previous.RawTime, revolution.RawTime, maxTime);
            var count = Delta(previous.Count, revolution.Count, maxCount);

            if (time == 0)
            {
                repeats++;
                if (repeats >= StoppedAfterRepeats)
                {
                    Value = 0;
                }

                return;
            }

            repeats = 0;
            Value = count / (time / timeResolution);
        }

        private static int Delta(int previous, int current, int max)
        {
            return current >= previous ? current - previous : max - previous + current + 1;
        }
    }
}
