/*
 * Once per second, reads the rider's sample buffers for power, cadence and heart rate and passes
 * their average and maximum to the PerformanceValuesView on the same object. An attribute is
 * skipped when it has no buffer or when either statistic is NaN, so its bar is only created once
 * both numbers are real.
 */
using System;
using Sydenor.Backend;
using Sydenor.Backend.Training.Riders;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class PerformanceValuesViewController : ViewController
    {
        public PerformanceValuesViewController() : base()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<PerformanceValuesView>();
        }

        static readonly TimeSpan updateInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Nothing updates while this is null.
        /// </summary>
        public WorkoutRider Rider { get; set; }

        private void Update()
        {
            if (Rider == null) return;
            // Throttles refreshes to one per updateInterval.
            if (Clock.SecondsSince(lastUpdate) < updateInterval.TotalSeconds) return;
            
            UpdateValue(SydenorAttribute.Power);
            UpdateValue(SydenorAttribute.Cadence);
            UpdateValue(SydenorAttribute.HeartRate);
            
            lastUpdate = Clock.Now;
        }
        
        void UpdateValue(SydenorAttribute attribute)
        {
            var samples = Rider.GetSamplesBuffer(attribute);
            if (samples == null)
                return;
            
            var valueAvg = samples.Average;
            var valueMax = samples.Maximum;

            // Both statistics must be numbers. A NaN in either leaves the bar's previous text.
            if (!double.IsNaN(valueAvg) && !double.IsNaN(valueMax))
            {
                view.UpdateValue(attribute, valueAvg, valueMax);
            }
        }
        

        TimeSpan lastUpdate;
        PerformanceValuesView view;
    }
}
