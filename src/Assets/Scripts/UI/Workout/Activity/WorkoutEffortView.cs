/*
 * A rounded panel with a title and a WorkoutEffortChart inset by ChartInsets. Set generates the
 * chart at the panel size minus the insets and then resizes the panel. LayoutChildren derives the
 * chart's size and position again from the current panel size, so later size changes keep the
 * insets.
 */
using System;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.SelectWorkout;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Activity {
	public class WorkoutEffortView : UIView {
		public const int DefaultWidth = 1600;
		public const int DefaultHeight = 457;
		
		private static readonly Insets ChartInsets = new Insets(32, 126, 48, 32);
		
		private UILabel titleLabel;		
		private WorkoutEffortChart workoutEffortChart;
		
		protected override void Initialize() {
			base.Initialize();

			BackgroundColor = Colors.Workouts.Surface;
			SetCornerRadius(16);

			titleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			titleLabel.name = "titleLabel";
			titleLabel.Color = Colors.Workouts.Light;
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			titleLabel.Text = I18n.Workout.Get("workoutProfile") + " / " + I18n.Workout.Get("effort").ToLower();
			titleLabel.TrimSize();
			titleLabel.Height = 24;
			
			workoutEffortChart = UIRect.Create<WorkoutEffortChart>(transform, "workoutEffortChart");
		}
		
		public void Set(WorkoutData workout, WorkoutEffortPlotData effortData, float width, float height, 
			Func<WorkoutIntervalData, float> valueFunc = null) {
			// Negative results are clamped to 0, so a panel narrower than the horizontal insets
			// gets a zero-width chart rather than a negative one.
			var chartWidth = width - ChartInsets.leftRight;
			if (chartWidth < 0) {
				chartWidth = 0;
			}
			
			var chartHeight = height - ChartInsets.topBottom;
			if (chartHeight < 0) {
				chartHeight = 0;
			}
			
			// A null valueFunc is passed to the chart unchanged.
			workoutEffortChart.Generate(workout, effortData, chartWidth, chartHeight, valueFunc);
			
			Size = new Vector2(width, height);
		}

		protected override void LayoutChildren() {
			base.LayoutChildren();
			
			// The title sits at a fixed offset, and the chart is placed at the left and top
			// insets.
			titleLabel.Position = new Vector2(24, 16);

			workoutEffortChart.Width = Mathf.Max(0, Width - ChartInsets.leftRight);
			workoutEffortChart.Height = Mathf.Max(0, Height - ChartInsets.topBottom);
			workoutEffortChart.Position = new Vector2(ChartInsets.left, ChartInsets.top);
		}
	}
}
