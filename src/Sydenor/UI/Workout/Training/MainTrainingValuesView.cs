/*
 * Shows the live power, heart-rate and cadence readings as large icon-and-number tiles that are
 * created on first use. Its controller, added in Awake, pushes raw values into UpdateValue.
 * UpdateValue filters the attribute, creates the tile if needed, formats the value into a value
 * part and a unit part, and hands them to the tile. The tile arrangement depends on how many tiles
 * exist, and nothing is placed until a power tile exists.
 */
using System;
using System.Collections.Generic;
using Sydenor.UI.Device;
using Sydenor.UI.Training.Extensions;
using Sydenor.Utils;
using UnityEngine;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Workout.Training;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Workout.Training
{
    public class MainTrainingValuesView : UIRect
    {
        /// <summary>
        /// Fixed height that TrimSize applies.
        /// </summary>
        const int ViewHeight = 112;
        
        public MainTrainingValuesViewController Controller { get; private set; }

        /// <summary>
        /// Invoked after each new tile is created and laid out, so a listener can react to the view
        /// growing.
        /// </summary>
        public Action ValueViewAddedAction { get; set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<MainTrainingValuesViewController>();
        }

        /// <summary>
        /// Only UpdateValue calls this, after its attribute filter. So at most the three filtered
        /// attributes ever get a tile, and the layout rules below rely on that. A new tile triggers
        /// an immediate parent layout and then its own layout, before listeners are told.
        /// </summary>
        MainValueView GetOrCreateValueView(UiSydenorAttribute attribute)
        {
            if (valueViews.ContainsKey(attribute))
            {
                return valueViews[attribute];
            }

            var valueView = UIRect.Create<MainValueView>(transform);
            valueView.SetAttribute(attribute);
            valueViews.Add(attribute, valueView);
            LayoutChildren();
            valueView.LayoutChildrenIfNeeded();
            ValueViewAddedAction?.Invoke();
            return valueView;
        }

        public void UpdateValue(UiSydenorAttribute attribute, double value)
        {
            if (!ShowAttributeValue(attribute))
                return;
            // The tile is created before formatting is checked. An attribute whose format yields
            // nothing still gets an empty tile.
            var valueView = GetOrCreateValueView(attribute);
            if (valueView == null)
                return;
            
            var res = FormatValue(attribute, value);
            if (res.Length == 0) 
                return;
            // Expects the formatter to return the value text first and the unit text second.
            var formattedValue = res[0];
            var formattedUnit = res[1];
            
            // NaN replaces only the number. The unit still shows.
            if (double.IsNaN(value))
                formattedValue = "N/A";
        
            valueView.UpdateValue(formattedValue, formattedUnit.ToUpper());
        }

        bool ShowAttributeValue(UiSydenorAttribute attribute)
        {
            if (attribute is UiSydenorAttribute.HeartRate or UiSydenorAttribute.Cadence or UiSydenorAttribute.Power)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Attributes outside the switch leave the empty array, which makes UpdateValue stop.
        /// </summary>
        string[] FormatValue(UiSydenorAttribute attribute, double value)
        {
            var res = new string[0];
            switch (attribute)
            {
                case UiSydenorAttribute.Power:
                    res = Units.FormatPowerParts(value);
                    break;
                case UiSydenorAttribute.HeartRate:
                    res = Units.FormatHeartRateParts(value);
                    break;
                case UiSydenorAttribute.Cadence:
                    res = Units.FormatCadenceParts(value);
                    break;
            }

            return res;
        }
        
        public void TrimSize()
        {
            // One tile-width per tile; 144 matches MainValueView.ViewWidth. Three tiles give 432 ×
            // 112.
            Size = new Vector2(valueViews.Count * 144, ViewHeight);
            NeedsLayoutChildren = true;
        }
        
        Dictionary<UiSydenorAttribute, MainValueView> valueViews = new Dictionary<UiSydenorAttribute, MainValueView>();

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            if (valueViews.Count == 0) 
                return;

            // Without a power tile, nothing is placed, even if heart rate or cadence tiles exist.
            if (!valueViews.ContainsKey(UiSydenorAttribute.Power))
                return;

            var powerValue = valueViews[UiSydenorAttribute.Power];
            // With power present, a count of 1 means power alone and 3 means all three. Either way
            // power gets the larger 64 value height.
            if (valueViews.Count == 1 || valueViews.Count == 3)
            {
                powerValue.ValueHeight = 64;
                powerValue.TrimSize();
                powerValue.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

                // Power alone ends here. With three tiles, both other tiles exist, so the Cadence
                // indexer below cannot miss.
                if (!valueViews.TryGetValue(UiSydenorAttribute.HeartRate, out var hrValue))
                    return;
                hrValue.TrimSize();
                hrValue.Layout(0, 1, 0, 1, 0, 0, 0, 0);

                var cadenceValue = valueViews[UiSydenorAttribute.Cadence];
                cadenceValue.TrimSize();
                cadenceValue.Layout(1, 1, 1, 1, 0, 0, 0, 0);
            }
            else
            {
                powerValue.ValueHeight = 56;
                powerValue.TrimSize();

                if (valueViews.TryGetValue(UiSydenorAttribute.HeartRate, out var hrValue))
                {
                    hrValue.TrimSize();
                    hrValue.Layout(0, 1, 0, 1, 0, 0, 0, 0);
                    powerValue.Layout(1, 1, 1, 1, 0, 0, 0, 0);
                }

                if (valueViews.TryGetValue(UiSydenorAttribute.Cadence, out var cadenceValue))
                {
                    powerValue.Layout(0, 1, 0, 1, 0, 0, 0, 0);
                    cadenceValue.TrimSize();
                    cadenceValue.Layout(1, 1, 1, 1, 0, 0, 0, 0);
                }
            }
        }
    }
}
