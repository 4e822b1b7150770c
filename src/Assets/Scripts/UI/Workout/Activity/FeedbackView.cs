/*
 * Draws a fixed-height rounded card with a title, a description, a status label and an interactive
 * rating control. Rating changes are forwarded to a callback supplied by the owner. The status
 * label's visibility tracks whether a rating has been given.
 */
using System;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Activity {
	public class FeedbackView : UIView {

		private const int ViewHeight = 72;
		
		public Action<int> RatingChangedAction { get; set; }
		
		#region Views

		private UILabel titleLabel;
		private UILabel descriptionLabel;
		private UILabel statusLabel;
		
		private InteractiveRatingView ratingView;

		#endregion

		#region Lifecycle

		protected override void Initialize() {
			base.Initialize();

			Height = ViewHeight;
			SetCornerRadius(16);
			BackgroundColor = Colors.Workouts.Surface;

			titleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			titleLabel.name = "titleLabel";
			titleLabel.Color = Colors.Workouts.White;
			titleLabel.Text = I18n.Workout.Get("rateWorkout");
			titleLabel.TrimSize();
			
			descriptionLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
			descriptionLabel.name = "descriptionLabel";
			descriptionLabel.Color = Colors.Workouts.Light;
			descriptionLabel.Text = I18n.Workout.Get("rateWorkoutDescription");
			descriptionLabel.TrimSize();

			statusLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
			statusLabel.name = "statusLabel";
			statusLabel.Color = Colors.Workouts.Light;
			statusLabel.Text = I18n.Workout.Get("noRatingYet");
			statusLabel.TrimSize();
			
			ratingView = UIRect.Create<InteractiveRatingView>(transform);
			ratingView.name = "ratingView";
			ratingView.IconSize = new Vector2(24, 24);
			ratingView.TrimSize();
			// Ratings from the control pass through RatingChanged, so the status label updates
			// before the owner is told.
			ratingView.RatingChangedAction = RatingChanged;

		}
		

		#endregion

		public void RatingChanged(int rating) {
			// A rating of 0 shows the no-rating text again, and any positive rating hides it. A
			// null callback is skipped.
			statusLabel.Hidden = rating > 0;
			RatingChangedAction?.Invoke(rating);
		}

		protected override void LayoutChildren() {
			base.LayoutChildren();
			
			titleLabel.Layout(0.0f, 0.5f, 0.0f, 0.5f, 24);
			descriptionLabel.Layout(0.0f, 0.5f, 0.0f, 0.5f,  titleLabel.Right + 24);
			ratingView.Layout(1.0f, 0.5f, 1.0f, 0.5f, 0, 0, 24);
			// The right offset is the distance from the card's right edge to the rating view's
			// left edge, plus 24, so ratingView must be laid out first. With Width 600 and
			// ratingView.Left 480, the offset is 144.
			statusLabel.Layout(1.0f, 0.5f, 1.0f, 0.5f, 0, 0, Width - ratingView.Left + 24);
		}
	}
}
