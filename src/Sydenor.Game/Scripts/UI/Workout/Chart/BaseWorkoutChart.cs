/*
 * Builds a workout chart from a Y axis of value labels, an X axis of time labels, one dashed
 * horizontal grid line per Y label and a plot drawn by a subclass. GenerateInternal runs in a
 * fixed order: it stores the workout and value function, finds the lowest and highest intervals,
 * builds the Y labels and then the X labels, sizes the plot and calls GeneratePlot. LayoutChildren
 * then places every child from the current size, reusing positionsY and the plot's
 * MaxIntervalValuePosition.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Chart.Axes;
using Sydenor.UI.Workout.Chart.Grids;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
    public abstract class BaseWorkoutChart<PlotType> : UIView
        where PlotType : BaseWorkoutPlot
    {
        protected const int PlotAxisXSpace = 8;
        protected const int PlotLabelYSpace = 24;

        /// <summary>
        /// Pixels of width per X label: a width of 450 gives floor(4.5) = 4 labels.
        /// </summary>
        protected const float MinAxisXTicksStep = 100f;
        protected const float MinAxisYTicksStep = 50f;

        protected const float GridYThickness = 1f;

        /// <summary>
        /// One grid line per entry of positionsY; LayoutChildren pairs the two lists by index.
        /// </summary>
        protected readonly List<GridY> gridsY = new List<GridY>();

        protected WorkoutData workout;
        protected Func<WorkoutIntervalData, float> valueFunc;

        protected WorkoutIntervalData maxInterval;
        protected WorkoutIntervalData minInterval;

        /// <summary>
        /// Y label positions as fractions of the maximum value, so 1 is the maximum and 0 is a
        /// value of zero.
        /// </summary>
        protected List<float> positionsY;

        protected AxisX axisX;
        protected AxisY axisY;

        protected PlotType plot;

        protected override void Initialize()
        {
            base.Initialize();

            axisX = UIRect.Create<AxisX>(transform, "axisX");
            axisY = UIRect.Create<AxisY>(transform, "axisY");

            plot = UIRect.Create<PlotType>(transform, "plot");
        }

        protected void GenerateInternal(
            WorkoutData workout,
            float width,
            float height,
            Func<WorkoutIntervalData, float> valueFunc = null)
        {
            this.workout = workout;

            if (valueFunc == null)
            {
                valueFunc = (s) => s.PrimaryValue;
            }
            this.valueFunc = valueFunc;

            // Both must be set before the Y labels are built, because CreateAxisYLabels reads them
            // through valueFunc.
            minInterval = workout.GetMinimumInterval(valueFunc);
            maxInterval = workout.GetMaximumInterval(valueFunc);

            // Create and set Y Axis
            List<string> labelsY = CreateAxisYLabels(height, out positionsY);

            axisY.SetLabels(labelsY, positionsY);
            // Trimmed before the plot is sized, because the plot width subtracts axisY.Width; the
            // X axis height is trimmed for the same reason.
            axisY.TrimWidth();

            // Create and set X Axis
            List<string> labelsX = CreateAxisXLabels(width, out List<float> positionsX);

            axisX.SetLabels(labelsX, positionsX);
            axisX.TrimHeight();

            // Calculate plot size
            int intPlotWidth = (int)(width - axisY.Width - PlotLabelYSpace);
            // Clamped to zero when the axes leave no room: a width of 60 with a 50-pixel Y axis
            // gives 60 - 50 - 24 = -14.
            if (intPlotWidth < 0)
            {
                intPlotWidth = 0;
            }

            int intPlotHeight = (int)(height - axisX.Height - PlotAxisXSpace);
            if (intPlotHeight < 0)
            {
                intPlotHeight = 0;
            }

            // Generate grid lines
            ClearGridsY();
            for (int i = 0; i < positionsY.Count; i++)
            {
                GridY grid = CreateGridY(GridYStyle.Dashed, intPlotWidth);

                gridsY.Add(grid);
            }

            // Generate plot
            GeneratePlot(intPlotWidth, intPlotHeight);

            // Moves the plot above the grid lines, which were added after it.
            plot.SetAsLastSibling();

            Size = new Vector2(width, height);

            NeedsLayoutChildren = true;
        }

        protected GridY CreateGridY(GridYStyle style, int width)
        {
            GridY grid = UIRect.Create<GridY>(transform);
            grid.name = "gridY";

            grid.Generate(style, width);

            grid.Height = GridYThickness;

            return grid;
        }

        protected abstract void GeneratePlot(int width, int height);

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Y grows downward here, and the plot and Y axis share bottomLeftPos as their bottom
            // edge. The height follows the current Height rather than the clamped value from
            // GenerateInternal.
            float intPlotHeight = Height - axisX.Height - PlotAxisXSpace;

            float bottomLeftPos = intPlotHeight;

            // The Y axis spans the MaxIntervalValuePosition fraction of the plot height, measured
            // up from its bottom, so label position 1 sits at that height.
            axisY.Height = intPlotHeight * plot.MaxIntervalValuePosition;
            axisY.Left = 0;
            axisY.Bottom = bottomLeftPos;

            axisX.Width = Width - axisY.Right - PlotLabelYSpace;
            axisX.Position = new Vector2(axisY.Right + PlotLabelYSpace, bottomLeftPos + PlotAxisXSpace);

            plot.Size = new Vector2(axisX.Width, intPlotHeight);
            plot.Left = axisX.Left;
            plot.Bottom = bottomLeftPos;

            for (int i = 0; i < gridsY.Count; i++)
            {
                GridY grid = gridsY[i];
                float position = positionsY[i];

                grid.Width = axisX.Width;
                grid.Left = axisX.Left;
                // With axisY.Top 100, Height 200 and position 0.75, the line's center is 100 + 200
                // * 0.25 = 150.
                grid.CenterY = axisY.Top + axisY.Height * (1f - position);
            }
        }

        protected void ClearGridsY()
        {
            foreach (GridY grid in gridsY)
            {
                UnityEngine.Object.Destroy(grid.gameObject);
            }

            gridsY.Clear();
        }

        protected List<string> CreateAxisXLabels(float width, out List<float> positions)
        {
            List<string> labels = new List<string>();
            positions = new List<float>();

            float duration = workout.Duration;

            // Axis label count
            int labelCount = Mathf.FloorToInt(width / MinAxisXTicksStep);
            // At least two labels, so the divisor labelCount - 1 is never zero.
            if (labelCount < 2)
            {
                labelCount = 2;
            }

            // Labels and positions
            for (int i = 0; i < labelCount; i++)
            {
                float position = (float)i / (labelCount - 1);
                float time = duration * position;

                // Every label but the last is snapped down and its position is recomputed from the
                // snapped time. The last label keeps the exact duration at position 1.
                if (i < labelCount - 1)
                {
                    time = VTMath.Floor(time, 10); // 10 seconds
                    position = time / duration;
                }

                time = Mathf.Clamp(time, 0f, duration);
                position = Mathf.Clamp01(position);

                string label = TimeFormatter.Format(time, TimeFormat.Style16);
                
                labels.Add(label);
                positions.Add(position);
            }

            return labels;
        }

        protected List<string> CreateAxisYLabels(float height, out List<float> positions)
        {
            List<string> labels = new List<string>();
            positions = new List<float>();

            float maxValue = valueFunc(maxInterval);
            float minValue = valueFunc(minInterval);

            // Counts the intervals for each exact value, leaving out the minimum and maximum,
            // which are appended separately.
            Dictionary<float, int> valueUsageMap = new Dictionary<float, int>();

            foreach (WorkoutIntervalData interval in workout.Intervals)
            {
                float intervalValue = valueFunc(interval);

                if (intervalValue == minValue || intervalValue == maxValue)
                {
                    continue;
                }

                if (valueUsageMap.ContainsKey(intervalValue))
                {
                    valueUsageMap[intervalValue]++;
                }
                else
                {
                    valueUsageMap[intervalValue] = 1;
                }
            }

            // Sort by usage
            int i = 0;
            float[] values = new float[valueUsageMap.Count + 2];
            int[] usages = new int[valueUsageMap.Count + 2];

            foreach (var kvp in valueUsageMap)
            {
                values[i] = kvp.Key;
                usages[i] = kvp.Value;
                i++;
            }

            // Sorts only the counted entries, ascending by usage, and moves each value along with
            // its count.
            Array.Sort<int, float>(usages, values, 0, valueUsageMap.Count);

            // Appended last, so the backward walk tries the maximum first, then the minimum, then
            // the other values from most to least used.
            values[i] = minValue;
            values[i + 1] = maxValue;

            // Clip labels
            i = values.Length - 1;
            // A candidate is kept only if it lies at least MinAxisYTicksStep pixels from each
            // label already kept. With height 300 and maximum 200, a minimum of 100 sits at 0.5,
            // 150 pixels away, and stays; 180 sits at 0.9, only 30 pixels away, and is dropped.
            for (; i >= 0; i--)
            {
                float value = values[i];
                float position = value / maxValue;

                // Verify that every label has enough space
                bool isEnough = true;

                foreach (float labelPosition in positions)
                {
                    float minAxisYStep = Mathf.Abs(labelPosition - position) * height;

                    if (minAxisYStep < MinAxisYTicksStep)
                    {
                        isEnough = false;
                        break;
                    }
                }

                // Labels come out in acceptance order, not sorted by value.
                if (isEnough)
                {
                    labels.Add(FormatAxisYLabel(value));
                    positions.Add(position);
                }
            }

            return labels;
        }

        private string FormatAxisYLabel(float value)
        {
            return workout.Type
                .GetUnitFormatter()
                .Format(value, UnitFormat.Style1);
        }
    }
}
