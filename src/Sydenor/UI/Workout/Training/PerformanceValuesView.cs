/*
 * Keeps a column of summary bars, one per attribute, created the first time that attribute is
 * reported. Each new bar fades in from transparent. Bars stack upward from the bottom edge in a
 * fixed order, whichever subset exists: heart rate, then power, then cadence, 8 units apart.
 */
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Training.Riders;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class PerformanceValuesView : UIRect
    {
        const float VerticalSpacing = 8;

        readonly Dictionary<SydenorAttribute, PerformanceValueView> valueViews = new Dictionary<SydenorAttribute, PerformanceValueView>();

        public PerformanceValuesViewController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<PerformanceValuesViewController>();
        }
        
        PerformanceValueView GetOrCreateValueView(SydenorAttribute attribute)
        {
            if (valueViews.ContainsKey(attribute))
            {
                return valueViews[attribute];
            }
            
            var valueView = UIRect.Create<PerformanceValueView>(transform);
            // Starts transparent and animates alpha to 1 with a 0.5 time argument, so a new bar
            // fades in instead of popping up.
            valueView.Alpha = 0;
            valueView.SetAlphaAnimated(1, 0.5f);
            valueView.SetAttribute(attribute);
            
            valueViews.Add(attribute, valueView);
            // Stacking is done right away, so the new bar is placed before it first shows values.
            NeedsLayoutChildren = true;
            LayoutChildrenIfNeeded();

            return valueView;
        }

        public void UpdateValue(SydenorAttribute attribute, double avg, double max)
        {
            if (!ShowAttributeValue(attribute))
                return;
            var valueView = GetOrCreateValueView(attribute);
            
            if (valueView == null)
                return;
            // "F0" rounds to whole numbers, so an average of 142.6 shows "143".
            valueView.UpdateValue(avg.ToString("F0"), max.ToString("F0"));
            // Width can change with every new value. The vertical stacking does not depend on it,
            // because each bar is left-aligned.
            valueView.TrimSize();
        }
        
        private bool ShowAttributeValue(SydenorAttribute attribute)
        {
            if (attribute is SydenorAttribute.HeartRate or SydenorAttribute.Cadence or SydenorAttribute.Power)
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

            // Coordinates grow downward here: each bar's top minus the spacing becomes the next
            // bar's bottom. With Height 200 and 36-high bars, heart rate spans 164–200, power
            // spans 120–156 and cadence ends at 112.
            var bottom = Height;

            // Pins a bar's left and bottom and returns the bottom for the next bar up.
            float PositionView(PerformanceValueView v)
            {
                v.Left = 0;
                v.Bottom = bottom;
                return v.Top - VerticalSpacing;
            }

            // A missing attribute leaves no gap; the next present bar takes its place.
            if (valueViews.TryGetValue(SydenorAttribute.HeartRate, out var view))
            {
                bottom = PositionView(view);
            }
            
            if (valueViews.TryGetValue(SydenorAttribute.Power, out view))
            {
                bottom = PositionView(view);
            }

            if (valueViews.TryGetValue(SydenorAttribute.Cadence, out view))
            {
                PositionView(view);
            }
        }
    }
}
