/*
 * Serializable split of an activity, pairing a distance with a time, with both a full and a
 * parameterless constructor.
 */
using System;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivitySplitData
    {
        public double Distance;

        public double Time;

        public ActivitySplitData(double distance, double time)
        {
            Distance = distance;
            Time = time;
        }

        public ActivitySplitData()
        {
        }
    }
}
