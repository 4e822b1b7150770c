/*
 * Immutable group-ride setting holding a time gap, a force reduction coefficient and whether the
 * gap is estimated. The default has no gap and a coefficient of 1.
 */
namespace Sydenor.Backend.Training.GroupRide
{
    public class GroupRideReality
    {
        public GroupRideReality(double timeGap, double forceReductionCoefficient, bool gapEstimated)
        {
            TimeGap = timeGap;
            ForceReductionCoefficient = forceReductionCoefficient;
            GapEstimated = gapEstimated;
        }

        public static GroupRideReality CreateDefault()
        {
            return new GroupRideReality(0, 1, gapEstimated: true);
        }

        public double ForceReductionCoefficient { get; }
        public double TimeGap { get; }
        public bool GapEstimated { get; }
        /// <summary>
        /// Truncates to a whole percentage, so 0.755 gives 75.
        /// </summary>
        public int RealityLevel => (int)(100 * ForceReductionCoefficient);
    }
}
