/*
 * Full-screen dimmed overlay that stacks a loading animation, an optional message and an optional
 * cancel button in a column centered on the view. SetMessage and SetCancelAction show or hide the
 * two optional parts and request a layout. GetContentHeight sums the visible parts so that
 * LayoutChildren can center the column vertically.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils;
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.LoadingIndicator
{
    public class FullScreenLoadingIndicatorView : UIView
    {
        /// <summary>
        /// Gap between the animation and whatever follows it.
        /// </summary>
        private const int AnimationSpacing = 24;
        /// <summary>
        /// Gap between the message and the cancel button.
        /// </summary>
        private const int MessageSpacing = 40;

        private LoadingIndicatorView loadingIndicatorView;
        private UILabel messageLabel;
        private UIButton cancelButton;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Workouts.Black80;

            loadingIndicatorView = UIRect.Create<LoadingIndicatorView>(transform);
            loadingIndicatorView.name = "loadingIndicatorView";
            loadingIndicatorView.Size = new Vector2(200, 200);

            messageLabel = LabelFactory.Create(transform, AnimationSpacing, Fonts.Workouts.Roboto700);
            messageLabel.name = "messageLabel";
            messageLabel.Color = Colors.Workouts.White;
            messageLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            messageLabel.Hidden = true;

            cancelButton = ButtonFactory.Workouts.CreateJonquil(
                transform,
                I18n.General.Get("cancelButton"),
                size: ButtonSize.Plain,
                style: ButtonFactory.Workouts.ButtonStyle.Plain,
                iconPosition: IconPosition.Left);
            cancelButton.name = "cancelButton";
            cancelButton.Hidden = true;
        }

        public void SetCancelAction(Action action)
        {
            // Previous listeners are removed, so only the latest action runs; a null action hides
            // the button.
            cancelButton.OnClick.RemoveAllListeners();
            if (action != null)
            {
                cancelButton.OnClick.AddListener(action.Invoke);
                cancelButton.Hidden = false;
            }
            else
            {
                cancelButton.Hidden = true;
            }

            NeedsLayoutChildren = true;
        }

        public void SetMessage(string text)
        {
            messageLabel.Text = text;
            // Null or empty text hides the label and drops it from the column.
            messageLabel.Hidden = string.IsNullOrEmpty(text);
            messageLabel.TrimSize();

            NeedsLayoutChildren = true;
        }

        private float GetContentHeight()
        {
            float height = loadingIndicatorView.Height;

            // One AnimationSpacing gap is added when anything follows the animation.
            if (!messageLabel.Hidden || !cancelButton.Hidden)
            {
                height += AnimationSpacing;
            }
            if (!messageLabel.Hidden)
            {
                height += messageLabel.Height;
            }
            if (!cancelButton.Hidden)
            {
                height += cancelButton.Height;
            }
            
            // For example, an animation of 200, a message of 30 and a button of 48 give 200 + 24 +
            // 30 + 48 + 40 = 342.
            if (!messageLabel.Hidden && !cancelButton.Hidden)
            {
                height += MessageSpacing;
            }
            return height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            float centerX = Width / 2;
            // Centers the column: with Height 1080 and content 342, the animation's top is at 369
            // and the button ends at 711.
            float offsetY = (Height - GetContentHeight()) / 2;

            loadingIndicatorView.CenterX = centerX;
            loadingIndicatorView.Top = offsetY;

            // Each visible part starts below the previous one; a hidden message leaves the button
            // AnimationSpacing below the animation.
            offsetY = loadingIndicatorView.Bottom + AnimationSpacing;
            if (!messageLabel.Hidden)
            {
                messageLabel.CenterX = centerX;
                messageLabel.Top = offsetY;

                offsetY = messageLabel.Bottom + MessageSpacing;
            }
            if (!cancelButton.Hidden)
            {
                cancelButton.CenterX = centerX;
                cancelButton.Top = offsetY;
            }
        }
    }
}
