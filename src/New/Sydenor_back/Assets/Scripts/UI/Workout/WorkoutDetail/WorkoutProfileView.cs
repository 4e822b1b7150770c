/*
 * Shows a titled panel holding a WorkoutChart of one workout. Set generates the chart at the panel
 * size minus ChartInsets and then sets the panel Size. LayoutChildren gives the chart that same
 * inset size and places it at the inset's left and top offsets, below the fixed title. Because
 * both methods subtract the same inset sums, the chart keeps the size it was generated for.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using PeldaRia;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class WorkoutProfileView : UIView
    {
        #region Constants
        public const int DefaultWidth = 1600;
        public const int DefaultHeight = 457;
        /// <summary>
        /// Margins between the panel edge and the chart. Set and LayoutChildren both subtract the
        /// leftRight and topBottom sums from the panel size.
        /// </summary>
        private static readonly Insets ChartInsets = new Insets(32, 126, 48, 32);
        #endregion

        #region Fields
        UILabel titleLabel;
        WorkoutChart workoutChart;
        #endregion

        #region Lifecycle

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16);

            titleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.Workouts.Light;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            titleLabel.Text = I18n.Workout.Get("workoutProfile");
            // The title text never changes after this point, so it is trimmed once here and its
            // height is forced to 24.
            titleLabel.TrimSize();
            titleLabel.Height = 24;

            workoutChart = UIRect.Create<WorkoutChart>(transform, "workoutChart");
        }

        #endregion

        #region Methods

        public void Set(WorkoutData workout, float width, float height, Func<WorkoutIntervalData, float> valueFunc = null)
        {
            // Sizes below zero are clamped to 0. A width smaller than the horizontal inset sum
            // therefore generates a zero-width chart instead of a negative one.
            var chartWidth = width - ChartInsets.leftRight;
            if (chartWidth < 0)
            {
                chartWidth = 0;
            }

            var chartHeight = height - ChartInsets.topBottom;
            if (chartHeight < 0)
            {
                chartHeight = 0;
            }

            // valueFunc is passed on unchanged and may be null.
            workoutChart.Generate(workout, chartWidth, chartHeight, valueFunc);

            // Setting Size after generation triggers a layout pass, which re-derives the same
            // chart size.
            Size = new Vector2(width, height);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Position = new Vector2(24, 16);

            // Mathf.Max mirrors the clamping in Set, so both paths give the chart the same
            // non-negative size.
            workoutChart.Width = Mathf.Max(0, Width - ChartInsets.leftRight);
            workoutChart.Height = Mathf.Max(0, Height - ChartInsets.topBottom);
            workoutChart.Position = new Vector2(ChartInsets.left, ChartInsets.top);
        }

        #endregion
    }
}
