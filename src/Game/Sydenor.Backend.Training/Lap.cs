/*
 * Holds one finished lap of a rider: its name and the start and end times and distances, which are
 * set only by the constructor.
 */
namespace Sydenor.Backend.Training
{
    public class Lap
    {
        public string Name { get; private set; }
        public double StartTime { get; private set; }
        public double EndTime { get; private set; }
        public double StartDistance { get; private set; }
        public double EndDistance { get; private set; }

        /// <summary>
        /// Both derived values are end minus start, so a lap from 120 to 300 seconds covering 1000
        /// to 4000 meters gives 180 and 3000.
        /// </summary>
        public double Duration => EndTime - StartTime;
        public double Distance => EndDistance - StartDistance;

        public Lap(string name,
                   double startTime, double endTime,
                   double startDistance, double endDistance)
        {
            Name = name;
            StartTime = startTime;
            EndTime = endTime;
            StartDistance = startDistance;
            EndDistance = endDistance;
        }
    }
}
