/*
 * Polls the rider once per second and feeds the current power, cadence and heart-rate values to
 * the MainTrainingValuesView on the same object. Values the rider reports as not valid are
 * dropped, so a tile only appears once its attribute has produced a valid value.
 */
using System;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Device;
using Sydenor.UI.Training.Extensions;
using Sydenor.Utils;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class MainTrainingValuesViewController : ViewController
    {
        public MainTrainingValuesViewController() : base()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            // The view adds this controller to itself in its own Awake, so the component is found
            // on the same object.
            view = GetComponent<MainTrainingValuesView>();
        }
        
        static readonly TimeSpan updateInterval = TimeSpan.FromSeconds(1);

        public Rider Rider { get; set; }

        private void Update()
        {
            // Nothing updates until a rider is assigned.
            if (Rider == null) return;
            // Throttles to one refresh per updateInterval, however often Update runs.
            if (Clock.SecondsSince(lastUpdate) < updateInterval.TotalSeconds) return;
            
            UpdateValue(UiSydenorAttribute.Power);
            UpdateValue(UiSydenorAttribute.Cadence);
            UpdateValue(UiSydenorAttribute.HeartRate);
            
            // Stamped after all three updates, so the next refresh is measured from the end of
            // this one.
            lastUpdate = Clock.Now;
        }
        
        void UpdateValue(UiSydenorAttribute attribute)
        {
            var value = Rider.GetCurrentValue(attribute, out var isValid);
            // Invalid readings leave the tile's previous text in place.
            if (isValid)
            {
                view.UpdateValue(attribute, value);
            }
        }

        TimeSpan lastUpdate;
        MainTrainingValuesView view;
    }
}
