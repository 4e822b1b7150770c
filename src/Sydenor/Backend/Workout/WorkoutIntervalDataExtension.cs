using System;

namespace Sydenor.Backend.Workout
{
    public static class WorkoutIntervalDataExtension
    {
        public static void SetSkipped(this WorkoutIntervalData interval)
        {
            interval.PrimaryValue = Single.NaN;
            interval.SecondaryValue = Single.NaN;
        }

        public static bool IsSkipped(this WorkoutIntervalData interval)
        {
            return Single.IsNaN(interval.PrimaryValue) && Single.IsNaN(interval.SecondaryValue);
        }
    }
}
