/*
 * Shows an empty-state illustration with an optional message below it. The label is only created
 * on the first SetLabel call, so every size and layout method checks whether it exists. Without a
 * label the view is just the image; with one, image and text are stacked with a 24-unit gap.
 * TrimSize shrinks the view to that content, and LayoutChildren centers it.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class NoDataView: UIRect
    {
        private const float Spacing = 24f;

        private UIImage image;
        private UILabel label;

        protected override void Initialize()
        {
            base.Initialize();
            image = Create<UIImage>(transform);
            image.Sprite = Resources.Load<Sprite>("Images/Workouts/ilu-empty-state-no-data");
            image.Size = image.NativeSize / 2;
        }

        public void SetLabel(string text)
        {
            // Unity's bool conversion of the component stays false until the label has been
            // created here.
            if (!label)
            {
                label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
                label.HorizontalOverflow = HorizontalWrapMode.Overflow;
                label.Alignment = TextAnchor.MiddleCenter;
                label.Font = Fonts.Workouts.Roboto400;
                label.FontSize = 18;
                label.Color = Colors.Workouts.Light;
            }

            label.Text = text;
            label.TrimSize();
            NeedsLayoutChildren = true;
        }

        public void TrimSize()
        {
            Width = GetContentWidth();
            Height = GetContentHeight();
        }

        private float GetContentWidth()
        {
            if (label)
            {
                return Mathf.Max(image.Width, label.Width);
            }
            return image.Width;
        }

        private float GetContentHeight()
        {
            var height = image.Height;

            if (label)
            {
                // Spacing is only added when there is a label to separate from the image.
                height += label.Height + Spacing;
            }

            return height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            image.CenterX = Width * 0.5f;
            image.Top = (Height - GetContentHeight()) / 2;
            if (label)
            {
                label.CenterX = Width * 0.5f;
                label.Top = image.Bottom + Spacing;
            }
        }
    }
}
