/*
 * Each frame, recomputes a moving average of the rider's last power samples, but only when new
 * samples have arrived. The average is converted to workout units and passed with the rider's
 * target to the sibling EffortView, which is then recoloured by the original target. Nothing
 * happens until Rider is set, or for Slope workouts.
 */
using PeldaRia.UI.Controller;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Workout;
using Sydenor.Utils;
using UnityEngine;
using Sydenor.Backend;

namespace Sydenor.UI.Workout.Training
{
    public class EffortViewController : ViewController
    {
        // How many samples we take to calculate average power
        private const int MovingAverageBufferSize = 3;

        #region Fields
        EffortView effortView;

        double currentAverage;
        /// <summary>
        /// Buffer count when the average was last taken. An equal count means no new samples, so
        /// the frame does nothing.
        /// </summary>
        int powerValuesAveragedCount;
        #endregion

        #region Properties
        public WorkoutRider Rider { get; set; }

        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();
            effortView = GetComponent<EffortView>();
        }

        protected void Update()
        {
            if (Rider == null)
            {
                return;
            }

            if (Rider.Workout.Type == WorkoutType.Slope)
            {
                return;
            }

            if (TryUpdateAverage())
            {
                UpdateEffort();
            }
        }

        #endregion

        #region Methods
        bool TryUpdateAverage()
        {
            if (PowerSamplesBuffer.Count == powerValuesAveragedCount)
            {
                return false;
            }

            // Averages the samples GetLast returns. A NaN counts as 0 but still stays in the
            // divisor, so 200, NaN and 220 average to 140. No samples gives an average of 0.
            double[] samples = ListUtils.GetLast(PowerSamplesBuffer, MovingAverageBufferSize);

            double sum = 0;
            foreach (var sample in samples)
            {
                sum += double.IsNaN(sample) ? 0 : sample;
            }

            currentAverage = samples.Length > 0 ? sum / (double)samples.Length : 0;
            powerValuesAveragedCount = PowerSamplesBuffer.Count;

            return true;
        }

        System.Collections.Generic.List<double> PowerSamplesBuffer => Rider?.GetSamplesBuffer(SydenorAttribute.Power)?.Samples;

        void UpdateEffort()
        {
            // Converts with the workout type, weight and FTP so the average is in the same units
            // as TargetValue.
            var effort = (float)WorkoutHelper.ConvertWattsToWorkoutUnits(currentAverage, Rider.Workout.Type, Rider.Weight, Rider.Ftp);
            
            effortView.UpdateEffort((float)Rider.TargetValue, effort);
            ColorEffortView();
        }

        void ColorEffortView()
        {
            // The colour comes from TargetValueOrig, while the gauge position uses TargetValue.
            var color = WorkoutHelper.GetIntervalColor((float)Rider.TargetValueOrig, Rider.Workout.Type);
            effortView.SetCurrentIntervalColor(color);
        }
        #endregion
    }
}
