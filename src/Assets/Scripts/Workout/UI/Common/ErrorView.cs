/*
 * Shows a centered error state: an illustration, a single-line localized error message and a
 * localized retry button, stacked vertically with 24-unit gaps. SetLabel replaces the message and
 * SetButtonAction replaces the click handler. TrimSize then shrinks the view to its content, and
 * LayoutChildren centers the stack horizontally and vertically within whatever size the view has.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class ErrorView: UIRect
    {

        private const float Spacing = 24f;

        private UIButton button;
        private UIImage image;
        private UILabel label;

        protected override void Initialize()
        {
            base.Initialize();
            image = Create<UIImage>(transform);
            image.Sprite = Resources.Load<Sprite>("Images/Workouts/ilu-empty-state-error");
            // The sprite is shown at half its native size; for example, a 320x240 sprite displays
            // as 160x120.
            image.Size = image.NativeSize / 2;
            label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            label.Alignment = TextAnchor.MiddleCenter;
            label.Font = Fonts.Workouts.Roboto400;
            label.FontSize = 18;
            label.Color = Colors.Workouts.Light;
            label.Text = I18n.Workout.Get("anErrorHasOccured");
            label.TrimSize();
            // The button starts with a null action; SetButtonAction supplies the click handler.
            button = ButtonFactory.Create(transform, I18n.General.Get("tryAgainButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            button.BackgroundColor = Colors.Workouts.Jonquil;
            button.SetCornerRadius(4f);
            button.Label.Font = Fonts.Workouts.Roboto700;
            button.Label.FontSize = 16;
            button.Label.Color = Colors.Workouts.Black;
            button.LeftInset = 16f;
            button.RightInset = 16f;
            button.MinWidth = 44f;
            button.SetPreferredWidth();
            button.Height = 40f;
        }

        public void SetLabel(string text)
        {
            label.Text = text;
            label.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void SetButtonAction(Action action)
        {
            // Clearing first makes repeated calls replace the handler instead of stacking several.
            button.OnClick.RemoveAllListeners();
            button.OnClick.AddListener(() => action());
        }

        public void TrimSize()
        {
            Width = GetContentWidth();
            Height = GetContentHeight();
        }

        private float GetContentWidth()
        {
            return Mathf.Max(image.Width, label.Width, button.Width);
        }

        private float GetContentHeight()
        {
            // Two Spacing gaps separate the three stacked children.
            return image.Height + label.Height + button.Height + Spacing * 2;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            image.CenterX = Width * 0.5f;
            // This offset centers the stack vertically; for example, Height 400 with 300 of
            // content puts the image top at 50.
            image.Top = (Height - GetContentHeight()) / 2;
            label.CenterX = Width * 0.5f;
            label.Top = image.Bottom + Spacing;
            button.CenterX = Width * 0.5f;
            button.Top = label.Bottom + Spacing;
        }
    }
}
