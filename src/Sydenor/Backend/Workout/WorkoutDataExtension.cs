using System;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Workout
{
    public static class WorkoutDataExtension
    {
        public static WorkoutIntervalData GetInterval(this WorkoutData workout, double time)
        {
            int index = workout.GetIntervalIndex(time);
            return workout.Intervals[index];
        }

        public static WorkoutIntervalData GetIntervalWithId(this WorkoutData workout, int id)
        {
            int index = workout.GetIntervalIndexWithId(id);
            if (index == -1)
            {
                return null;
            }
            return workout.Intervals[index];
        }

        public static int GetIntervalIndex(this WorkoutData workout, double time)
        {
            CheckWorkout(workout);
            if (time < 0)
            {
                return 0;
            }


            float endSecond = 0;
            for (int i = 0; i < workout.Intervals.Count; i++)
            {
                WorkoutIntervalData interval = workout.Intervals[i];
                endSecond += interval.Duration;
                if (endSecond >= time)
                {
                    return i;
                }
            }

            return workout.Intervals.Count - 1;
        }

        public static int GetIntervalIndexWithId(this WorkoutData workout, int id)
        {
            CheckWorkout(workout);
            return workout.Intervals.FindIndex(w => w.Id == id);
        }


        public static double GetIntervalStartTime(this WorkoutData workout, int index)
        {
            CheckWorkout(workout);
            if (index < 0 || index >= workout.Intervals.Count)
            {
                throw new System.ArgumentOutOfRangeException("index");
            }

            float time = 0;
            for (int i = 0; i < index; i++)
            {
                time += workout.Intervals[i].Duration;
            }
            return time;
        }

        public static WorkoutIntervalData GetMaximumInterval(this WorkoutData workout, Func<WorkoutIntervalData, float> valueFunc)
        {
            int index = workout.GetMaximumIntervalIndex(valueFunc);
            return workout.Intervals[index];
        }

        public static WorkoutIntervalData GetMinimumInterval(this WorkoutData workout, Func<WorkoutIntervalData, float> valueFunc)
        {
            int index = workout.GetMinimumIntervalIndex(valueFunc);
            return workout.Intervals[index];
        }

        public static int GetMaximumIntervalIndex(this WorkoutData workout, Func<WorkoutIntervalData, float> valueFunc)
        {
            CheckWorkout(workout);

            float maximumValue = float.MinValue;
            int maximumIndex = -1;

            for (int i = 0; i < workout.Intervals.Count; i++)
            {
                WorkoutIntervalData interval = workout.Intervals[i];
                float value = valueFunc(interval);
                if (value > maximumValue)
                {
                    maximumIndex = i;
                    maximumValue = value;
                }
            }

            return maximumIndex;
        }

        public static int GetMinimumIntervalIndex(this WorkoutData workout, Func<WorkoutIntervalData, float> valueFunc)
        {
            CheckWorkout(workout);

            float minimumValue = float.MaxValue;
            int minimumIndex = -1;

            for (int i = 0; i < workout.Intervals.Count; i++)
            {
                WorkoutIntervalData interval = workout.Intervals[i];
                float value = valueFunc(interval);
                if (value < minimumValue)
                {
                    minimumIndex = i;
                    minimumValue = value;
                }
            }

            return minimumIndex;
        }

        public static int SkipInterval(this WorkoutData workout, double time)
        {
            int splittedIndex = workout.SplitInterval(time);
            if (splittedIndex == -1)
            {
                return -1;
            }

            workout.Intervals[splittedIndex].SetSkipped();
            return splittedIndex;
        }

        public static int SplitInterval(this WorkoutData workout, double time)
        {
            int index = workout.GetIntervalIndex(time);
            WorkoutIntervalData interval = workout.Intervals[index];
            double startTime = workout.GetIntervalStartTime(index);
            double endTime = startTime + interval.Duration;

            if (time <= startTime || time >= endTime)
            {
                return -1;
            }

            WorkoutIntervalData newInterval = new WorkoutIntervalData
                                              {
                                                     Duration = (float)(endTime - time),
                                                     Id = interval.Id,
                                                     PrimaryValue = interval.PrimaryValue,
                                                     SecondaryValue = interval.SecondaryValue,
                                                     Order = interval.Order,
                                                     Text = interval.Text,
                                                     MediaTime = interval.MediaTime
                                              };
            workout.Intervals.Insert(index + 1, newInterval);
            interval.Duration -= newInterval.Duration;
            return index + 1;
        }

        public static void SetValueAt(this WorkoutData workout, int index, double value)
        {
            WorkoutIntervalData interval = workout.Intervals[index];
            interval.PrimaryValue = (float)value;
            interval.SecondaryValue = (float)value;
        }

        private static void CheckWorkout(WorkoutData workout)
        {
            if (workout.Intervals == null || workout.Intervals.Count == 0)
            {
                throw new System.ArgumentException("Workout must contain at least one interval.");
            }
        }

        public static Boolean IsFtpTest(this WorkoutData workout)
        {
            return workout.Id < 0;
        }
    }
}    
