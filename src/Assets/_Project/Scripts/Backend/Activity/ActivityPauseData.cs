/*
 * Serializable pause in an activity, described by a start time and a duration, with both a full
 * and a parameterless constructor.
 */
using System;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityPauseData
    {
        public double StartTime;

        public double Duration;

        public ActivityPauseData(double startTime, double duration)
        {
            StartTime = startTime;
            Duration = duration;
        }

        public ActivityPauseData()
        {
        }
    }
}
