/*
 * Shows autoscan progress as a half-size image riding above a progress bar, with a percentage
 * label below. LayoutChildren stacks the three children and slides the image to the bar's filled
 * point. Setting Value only marks layout as dirty, so the image moves on the next layout pass.
 */
namespace Sydenor.UI.Device
{
    using Factories;
    using PeldaRia.UI;
    using PeldaRia.Utils.Formatters;
    using static Sydenor.Utils.Units;
    using UnityEngine;

    /// <summary>
    /// Progress view for the autoscan.
    /// </summary>
    public class AutoscanProgressView : UIView
    {
        private const string LoadingBikerPath = "Images/loadingBiker";

        private const int ContentWidth = 355;
        private const int Space = 10;
        private const int Space2 = 31;

        private UIImage image;
        private UIProgressBar bar;
        private UILabel percentLabel;

        /// <summary>
        /// Initialize the view.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            Width = ContentWidth;

            image = UIRect.Create<UIImage>(transform, "image");
            image.Sprite = Resources.Load<Sprite>(LoadingBikerPath);
            // The image is half the sprite's native size, and the bar's width below is derived
            // from this image width.
            image.Size = image.NativeSize / 2;

            bar = ProgressBarFactory.Create(transform);
            bar.name = "bar";
            bar.Width = Width - image.Width;

            percentLabel = LabelFactory.Create(transform, 54, FontTypeFace.Monospaced);
            percentLabel.name = "percentLabel";
            percentLabel.Size = new Vector2(ContentWidth, 38);
            percentLabel.Alignment = TextAnchor.MiddleCenter;
            
            // This height must match the vertical stack built in LayoutChildren: image, a gap of
            // 10, bar, a gap of 31, then the label.
            Height = (image.Height + Space + bar.Height + Space2 + percentLabel.Height);
        }

        /// <summary>
        /// Layout the children.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            image.Top = 0;
            bar.Top = image.Bottom + Space;
            percentLabel.Top = bar.Bottom + Space2;

            // For example, a bar with Left 20, Width 300 and Value 0.45 puts the image centre at
            // 155.
            image.CenterX = bar.Left + (bar.Width * bar.Value);
            bar.CenterX = Width * 0.5f;
            percentLabel.CenterX = Width * 0.5f;

            bar.NeedsLayoutChildren = true;
            bar.LayoutChildrenIfNeeded();
        }

        /// <summary>
        /// Sets the progress bar center X position.
        /// </summary>
        public float ProgressBarCenterX
        {
            set
            {
                // Shifts the view by the distance between its own centre and the bar's centre, so
                // that the bar ends up centred on value.
                CenterX = value + (Width * 0.5f - bar.CenterX);
            }
        }

        /// <summary>
        /// Sets the progress bar center Y position.
        /// </summary>
        public float ProgressBarCenterY
        {
            set
            {
                CenterY = value + (Height * 0.5f - bar.CenterY);
            }
        }

        /// <summary>
        /// Sets the progress.
        /// </summary>
        public float Value
        {
            set
            {
                // The input is a percentage: 45 becomes a bar fraction of 0.45, while the label
                // formats the raw 45.
                bar.Value = value * 0.01f;
                percentLabel.Text = PercentFormatter.Format(value, UnitFormat.Style2);
                NeedsLayoutChildren = true;
            }
        }
    }
}
