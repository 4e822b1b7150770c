/*
 * Interval chart that shows a label over the interval under the mouse. Each frame, Update checks
 * whether the mouse moved, converts its screen position into plot coordinates and asks the plot
 * which interval lies there. It then fills, colors and places the label for that interval, and a
 * layout pass forces the same check. The label is hidden when the plot has no screen position or
 * no interval is hit.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Chart.DataLabels;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutChart : BaseWorkoutChart<WorkoutPlot>
    {
        private const int CapLabelSpace = 8;

        /// <summary>
        /// Index of the interval the label currently shows, or -1 when it is hidden; used to skip
        /// refilling the label for the same interval.
        /// </summary>
        private int intervalIndex = -1;
        private IntervalLabel intervalLabel;

        private Vector3 mousePosition;

        protected override void Initialize()
        {
            base.Initialize();

            intervalLabel = UIRect.Create<IntervalLabel>(transform);
            intervalLabel.name = "intervalLabel";
            intervalLabel.Hidden = true;
        }

        public void Generate(
            WorkoutData workout,
            float width,
            float height,
            Func<WorkoutIntervalData, float> valueFunc = null)
        {
            GenerateInternal(workout, width, height, valueFunc);

            // Keeps the label above the plot and grid lines created during generation.
            intervalLabel.SetAsLastSibling();
        }

        protected override void GeneratePlot(int width, int height)
        {
            plot.Generate(workout, width, height, valueFunc);
        }

        protected override void Update()
        {
            base.Update();

            UpdateIntervalLabel();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            UpdateIntervalLabel(true);
        }

        private void UpdateIntervalLabel(bool force = false)
        {
            Vector3 mousePosition = Input.mousePosition;

            // Unforced calls do nothing while the mouse stays still.
            if (!force && mousePosition == this.mousePosition)
            {
                return;
            }
            this.mousePosition = mousePosition;

            // Try get position on screen
            if (!plot.TryGetPositionOnScreen(out var position, out var screen))
            {
                intervalLabel.Hidden = true;
                intervalIndex = -1;
                return;
            }

            // Input.mousePosition starts at the bottom-left, so y is flipped before scaling to the
            // screen size. For example, with a 1920 by 1080 screen, mouse (960, 270) and the plot
            // at (100, 200), this gives x = 960 - 100 = 860 and y = 810 - 200 = 610.
            float wRatio = this.mousePosition.x / Screen.width;
            float hRatio = 1f - (this.mousePosition.y / Screen.height);

            float x = wRatio * screen.Width - position.x;
            float y = hRatio * screen.Height - position.y;

            int index = plot.GetIntervalIndexAtPoint(x, y);
            UpdateIntervalLabel(index);
        }

        private void UpdateIntervalLabel(int index)
        {
            if (index == -1)
            {
                // No interval
                intervalLabel.Hidden = true;
                intervalIndex = -1;
                return;
            }

            if (index == intervalIndex)
            {
                // Nothing to update
                return;
            }
            intervalIndex = index;

            WorkoutIntervalData interval = workout.Intervals[index];
            float value = valueFunc(interval);

            // Value
            string[] labelParts = workout.Type
                .GetUnitFormatter()
                .FormatParts(value);

            // FormatParts yields the number first and the unit second.
            intervalLabel.SetValue(labelParts[0]);
            intervalLabel.SetUnit(labelParts[1]);

            // Duration
            string labelDuration = TimeFormatter.Format(interval.Duration, TimeFormat.Style16);

            intervalLabel.SetDuration(labelDuration);

            // Colors
            intervalLabel.BackgroundColor = plot.GetIntervalColor(index);
            intervalLabel.FontColor = plot.GetIntervalFontColor(index);
            intervalLabel.SetPreferredSize();

            intervalLabel.Hidden = false;

            // Layout
            LayoutIntervalLabel(index);
        }

        private void LayoutIntervalLabel(int index)
        {
            if (index == -1)
            {
                return;
            }

            Rect boundingBox = plot.GetIntervalBoundingBox(index);

            intervalLabel.CenterX = plot.Position.x + (boundingBox.xMin + boundingBox.xMax) / 2f;
            // The label is centered over the interval's bounding box, which is in plot
            // coordinates. Its bottom sits CapLabelSpace above the box's top edge, yMin.
            intervalLabel.Bottom = plot.Position.y + boundingBox.yMin - CapLabelSpace;
        }
    }
}
