namespace Sydenor.UI.Activity.MultiLap
{
    /// <summary>
    /// Result of a multi-lap ride shown on the activity detail: lap times in seconds.
    /// </summary>
    public class MultiLapResultData
    {
        public double BestLapTime { get; }
        public double AverageLapTime { get; }

        public MultiLapResultData(double bestLapTime, double averageLapTime)
        {
            BestLapTime = bestLapTime;
            AverageLapTime = averageLapTime;
        }
    }
}
