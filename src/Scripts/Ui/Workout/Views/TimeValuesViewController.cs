/*
 * Each frame, reads the rider's elapsed training time and the workout's remaining time. It
 * forwards each value to the sibling TimeValuesView only when its whole-second part changes, and
 * drops NaN values before they reach the view.
 */
using Sydenor.Backend.Training.Riders;
using PeldaRia.Extensions;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Workout.Training
{
    public class TimeValuesViewController : ViewController
    {
        public WorkoutRider Rider { get; set; }

        private int newActual;
        private int newRemaining;

        /// <summary>
        /// Starting at the extremes of int makes the first ordinary reading differ, so both values
        /// are sent to the view on the first Update.
        /// </summary>
        private int lastActual = int.MinValue;
        private int lastRemaining = int.MaxValue;

        private TimeValuesView view;

        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<TimeValuesView>();
        }

        void Update()
        {
            if (Rider == null)
                return;

            var actual = Rider.TrainingTime;
            var remaining = Rider.Workout.Duration - Rider.WorkoutTime;

            // Comparing truncated seconds means, for example, 12.3 and 12.9 both become 12, so the
            // view is refreshed once per second rather than every frame.
            newActual = (int)actual;
            newRemaining = (int)remaining;

            if (newActual != lastActual)
            {
                UpdateValue(TimeType.Actual, actual);
                lastActual = newActual;
            }

            if (newRemaining != lastRemaining)
            {
                UpdateValue(TimeType.Remaining, remaining);
                lastRemaining = newRemaining;
            }
        }

        void UpdateValue(TimeType timeType, double time)
        {
            if (time.IsNotANumber())
            {
                return;
            }
            view.UpdateValue(timeType, time);
        }

        public enum TimeType
        {
            Actual,
            Remaining
        }
    }
}
