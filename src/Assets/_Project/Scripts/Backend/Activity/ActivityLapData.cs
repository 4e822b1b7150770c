/*
 * Serializable lap of an activity, made of a name plus start and end values for time and distance.
 * It has both a full constructor and a parameterless one.
 */
using System;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityLapData
    {
        public string Name;

        public double StartTime;

        public double EndTime;

        public double StartDistance;

        public double EndDistance;

        public ActivityLapData(string name, double startTime, double endTime, double startDistance,
            double endDistance)
        {
            Name = name;
            StartTime = startTime;
            EndTime = endTime;
            StartDistance = startDistance;
            EndDistance = endDistance;
        }

        public ActivityLapData()
        {
        }
    }
}
