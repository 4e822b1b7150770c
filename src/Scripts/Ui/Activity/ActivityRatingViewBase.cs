/*
 * Shows a title and a row of stars for rating the route, with a waiting indicator that is visible
 * from the start. Subclasses choose the view size and may shrink the stars. Callers hide the
 * indicator with SetWaitingIndicator(false) and receive the chosen rating through the action given
 * to Set.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Asks the rider to rate the route of the ride with stars.
    /// </summary>
    public abstract class ActivityRatingViewBase : UIView
    {
        private UILabel titleLabel;
        private UIWaitingIndicatorView waitingIndicator;

        public InteractiveRatingView RatingView { get; private set; }

        protected abstract Vector2 ViewSize { get; }

        protected virtual Vector2 StarSize => new Vector2(40, 40);

        protected override void Initialize()
        {
            base.Initialize();

            Size = ViewSize;
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            titleLabel = LabelFactory.Create(transform, I18n.Other.Get("activityDetailRateRouteLabel"), 19, Fonts.WorkSansBlack);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Size = new Vector2(Width - 40, 32);

            RatingView = UIRect.Create<InteractiveRatingView>(transform, "RatingView");
            RatingView.SetIconSize(StarSize);

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(this);
            // The view starts busy and stays so until the caller hides the indicator.
            SetWaitingIndicator(true);
        }

        public void SetWaitingIndicator(bool show)
        {
            if (show)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        public void Set(Action<int> ratingChangedAction)
        {
            // Replaces any earlier handler instead of adding another one.
            RatingView.RatingChangedAction = ratingChangedAction;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 20, 0, 0);
            RatingView.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 25);
        }
    }
}
