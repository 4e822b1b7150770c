/*
 * Holds the summary of one round of pings: how many succeeded and failed, and the minimum, maximum
 * and average round-trip times.
 */
namespace Sydenor.Backend.NetworkChecking.Model
{
    public class PingResult
    {
        public PingResult(int numberOfSuccesses, int numberOfFailures, long minTime, long maxTime, long avgTime)
        {
            NumberOfSuccesses = numberOfSuccesses;
            NumberOfFailures = numberOfFailures;

            MinTime = minTime;
            MaxTime = maxTime;
            AvgTime = avgTime;
        }

        public int NumberOfSuccesses { get; }
        public int NumberOfFailures { get; }
        public int TotalCount => NumberOfSuccesses + NumberOfFailures;

        public long MinTime { get; }
        public long MaxTime { get; }
        public long AvgTime { get; }

        /// <summary>
        /// This is a percentage from 0 to 100, not a fraction. For example, 3 successes out of 4
        /// gives 75. With no pings it returns 0 instead of dividing by zero.
        /// </summary>
        public double SuccessRation => TotalCount == 0 ? 0 : NumberOfSuccesses / (double)TotalCount * 100;

        public double FailureRation => TotalCount == 0 ? 0 : NumberOfFailures / (double)TotalCount * 100;
    }
}
