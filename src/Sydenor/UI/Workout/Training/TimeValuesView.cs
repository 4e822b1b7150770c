/*
 * Keeps up to two time readouts, elapsed and remaining, each created the first time its type is
 * reported. The text comes from TimeFormatter with Style1. Readouts are right-aligned and stack
 * upward from the bottom edge: remaining is lowest, elapsed above it, 8 units apart.
 */
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Training.Riders;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class TimeValuesView : UIRect
    {
        const float VerticalSpacing = 8;

        readonly Dictionary<TimeValuesViewController.TimeType, TimeValueView> valueViews = new ();

        public TimeValuesViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Adds the controller to this object. That controller is the caller of UpdateValue.
            Controller = AddComponent<TimeValuesViewController>();
        }
        
        TimeValueView GetOrCreateValueView(TimeValuesViewController.TimeType timeType)
        {
            if (valueViews.ContainsKey(timeType))
            {
                return valueViews[timeType];
            }
            
            var valueView = UIRect.Create<TimeValueView>(transform);
            // The type must be set before layout because it decides the height that the stacking
            // reads.
            valueView.SetTimeType(timeType);
            
            valueViews.Add(timeType, valueView);
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();

            return valueView;
        }

        public void UpdateValue(TimeValuesViewController.TimeType timeType, double value)
        {
            if (!ShowTimeTypeValue(timeType))
                return;
            
            var valueView = GetOrCreateValueView(timeType);
            
            if (valueView == null)
                return;
            // The double goes to the formatter unchanged; this class does no unit conversion.
            valueView.UpdateValue(TimeFormatter.Format(value, TimeFormat.Style1));
        }
        
        private bool ShowTimeTypeValue(TimeValuesViewController.TimeType timeType)
        {
            if (timeType is TimeValuesViewController.TimeType.Actual or TimeValuesViewController.TimeType.Remaining)
            {
                return true;
            }

            return false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            if (valueViews.Count == 0) 
                return;

            // Coordinates grow downward: each readout's top minus the spacing becomes the next
            // one's bottom.
            var bottom = Height;

            float PositionView(TimeValueView v)
            {
                // Right-aligned, so readouts of different widths share a right edge.
                v.Right = Width;
                v.Bottom = bottom;
                return v.Top - VerticalSpacing;
            }

            // If there is no remaining readout, the elapsed one drops to the bottom edge.
            if (valueViews.TryGetValue(TimeValuesViewController.TimeType.Remaining, out var view))
            {
                bottom = PositionView(view);
            }

            if (valueViews.TryGetValue(TimeValuesViewController.TimeType.Actual, out view))
            {
                PositionView(view);
            }
        }
    }
}
