/*
 * Chart that adds an effort overlay to the interval plot. On hover it shows a point on the effort
 * curve, a vertical line down to the plot bottom and a label with time, effort and interval value.
 * Update and each layout pass convert the mouse into plot coordinates and reject positions outside
 * the plot or where the plot reports no effort. Otherwise they fill the label, color it from the
 * plot and place all three views.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Chart.DataLabels;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public class WorkoutEffortChart : BaseWorkoutChart<WorkoutEffortPlot>
    {
        /// <summary>
        /// Stored by Generate before GenerateInternal, because GeneratePlot runs inside it and
        /// passes this data to the plot.
        /// </summary>
        private WorkoutEffortPlotData effortData;

        private EffortLabel effortLabel;
        private UIView effortPoint;
        private UIView effortLine;

        private Vector3 mousePosition;

        protected override void Initialize()
        {
            base.Initialize();

            effortLabel = UIRect.Create<EffortLabel>(transform);
            effortLabel.name = "effortLabel";
            effortLabel.Hidden = true;

            effortPoint = UIRect.Create<UIView>(transform);
            effortPoint.name = "effortPoint";
            // A 24-pixel marker with a 6-pixel white border and the largest corner radius.
            effortPoint.Size = new Vector2(24, 24);
            effortPoint.SetCornerRadius(float.MaxValue);
            effortPoint.BorderWidth = 6;
            effortPoint.BorderColor = Colors.Workouts.White;
            effortPoint.Hidden = true;

            effortLine = UIRect.Create<UIView>(transform);
            effortLine.name = "effortLine";
            effortLine.Width = 1;
            effortLine.BackgroundColor = Colors.Workouts.White;
            effortLine.Hidden = true;
        }

        public void Generate(
            WorkoutData workout,
            WorkoutEffortPlotData effortData,
            float width,
            float height,
            Func<WorkoutIntervalData, float> valueFunc = null)
        {
            this.effortData = effortData;

            GenerateInternal(workout, width, height, valueFunc);

            effortLine.SetAsLastSibling();
            effortPoint.SetAsLastSibling();
            // This order sets the stacking: the line lowest, then the point, then the label on top
            // of everything.
            effortLabel.SetAsLastSibling();
        }

        protected override void GeneratePlot(int width, int height)
        {
            plot.Generate(workout, effortData, width, height, valueFunc);
        }

        protected override void Update()
        {
            base.Update();

            UpdateEffortLabel();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            UpdateEffortLabel(true);
        }

        private void UpdateEffortLabel(bool force = false)
        {
            Vector3 mousePosition = Input.mousePosition;

            if (!force && mousePosition == this.mousePosition)
            {
                return;
            }
            this.mousePosition = mousePosition;

            // Try get position on screen
            if (!TryGetPositionOnScreen(out var position, out var screen))
            {
                ShowEffortLabel(false);
                return;
            }

            // The mouse position is flipped in y and scaled to the screen size before the chart's
            // offset is removed.
            float wRatio = (float)this.mousePosition.x / Screen.width;
            float hRatio = 1f - (float)this.mousePosition.y / Screen.height;

            float x = wRatio * screen.Width - position.x;
            float y = hRatio * screen.Height - position.y;

            // This chart's own screen position is used, so the plot's offset inside the chart is
            // subtracted to get plot coordinates.
            x -= plot.Left;
            y -= plot.Top;

            float axisXHeight = axisX != null
                ? axisX.Bottom - plot.Bottom
                : 0f;

            // The accepted height includes the band down to the X axis bottom, so hovering over
            // the time labels still shows the overlay.
            if (x < 0 || x > plot.Width || y < 0 || y > plot.Height + axisXHeight)
            {
                // Mouse outside the plot
                ShowEffortLabel(false);
                return;
            }

            // Returns the effort at x and replaces y with the curve's height there, so the point
            // sits on the curve rather than under the mouse.
            float effort = plot.GetEffortValueAtPoint(x, out y, out Color color);

            if (float.IsNaN(effort))
            {
                // Effort chart is disabled
                ShowEffortLabel(false);
                return;
            }

            float time = plot.GetTimeAtPoint(x);
            float value = plot.GetIntervalValueAtPoint(x);

            UpdateEffortLabel(time, value, effort, x, y, color);
        }

        private void UpdateEffortLabel(
            float time,
            float value,
            float effort,
            float x,
            float y,
            Color color)
        {
            string timeLabel = TimeFormatter.Format(time, TimeFormat.Style16);
            effortLabel.SetTime(timeLabel);

            // Effort
            var formatter = workout.Type.GetUnitFormatter();

            string[] parts = formatter.FormatParts(effort);
            effortLabel.SetEffortValue(parts[0]);
            effortLabel.SetEffortUnit(parts[1]);

            // Interval
            parts = formatter.FormatParts(value);
            effortLabel.SetIntervalValue(parts[0]);
            effortLabel.SetIntervalUnit(parts[1]);

            // Text is black on the plot's color, which the point shares.
            effortLabel.FontColor = Colors.Workouts.Black;
            effortLabel.BackgroundColor = color;
            effortPoint.BackgroundColor = color;
            effortLabel.SetPreferredSize();

            ShowEffortLabel(true);

            LayoutEffortLabel(x, y);
        }

        private void LayoutEffortLabel(float x, float y)
        {
            // Converts plot coordinates into this chart's coordinates by adding the plot's
            // position.
            Vector2 position = plot.Position + new Vector2(x, y);

            effortPoint.Center = position;

            // The line runs from the point down to the plot's bottom edge.
            effortLine.Height = plot.Height - y;
            effortLine.CenterX = position.x;
            effortLine.Top = position.y;

            effortLabel.CenterX = position.x;
            effortLabel.Bottom = effortPoint.Top - 8;
        }

        /// <summary>
        /// Shows or hides the label, point and line together.
        /// </summary>
        private void ShowEffortLabel(bool show)
        {
            effortLabel.Active = show;
            effortPoint.Active = show;
            effortLine.Active = show;
        }
    }
}
