/*
 * Records one pause as its start time and length, fixed at construction.
 */
namespace Sydenor.Backend.Training
{
    public class Pause
    {
        public double StartTime { get; private set; }
        public double Duration { get; private set; }

        public Pause(double startTime, double duration)
        {
            StartTime = startTime;
            Duration = duration;
        }
    }
}
