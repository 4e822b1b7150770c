/*
 * Draws a rounded 200×60 drafting gauge. A black 40-pixel strip at the top holds a fixed front
 * rider icon at the right, a movable back rider icon and a green-tinted gradient bar. The 20-pixel
 * strip below shows a caption on the left and the saving value on the right. SetDraftingPositions
 * rebuilds the gradient texture when the distance band changes, and SetDraftingValue moves the
 * back rider and rewrites the value. Show and Hide fade Alpha through FloatAnimation objects that
 * Update advances each frame.
 */
using System;
using Sydenor.Backend.Training.Drafting;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using UnityEngine;

namespace Sydenor.UI.Training.Drafting
{
    public class DraftingIndicatorView : UIView
    {
        private const string RiderIconPath = "Images/Icons/icon-cyclist";

        /// <summary>
        /// Time in seconds for a full fade; a partial fade scales it by the alpha still to cover.
        /// </summary>
        private const float AlphaAnimationDuration = 0.5f;

        private readonly Vector2 DefaultSize = new Vector2(200, 60);

        private readonly Vector2 ForegroundSize = new Vector2(200, 40);

        private readonly Vector2 RiderImageSize = new Vector2(20, 18);

        /// <summary>
        /// Horizontal insets of the rider track. GetX adds one rider width to the left inset, so a
        /// back rider at fraction 0 ends exactly on that inset.
        /// </summary>
        private readonly Insets DefaultInsets = new Insets(20, 0, 20, 0);

        /// <summary>
        /// Horizontal label insets; each label is half the view wide minus its inset, 200 / 2 − 16
        /// = 84 pixels.
        /// </summary>
        private readonly Insets LabelsInsets = new Insets(16, 0, 16, 0);

        /// <summary>
        /// Raised at the start of every Show and when an animated Hide completes; an instant Hide
        /// does not raise it.
        /// </summary>
        public Action VisibilityChangedAction { get; set; }

        private UIView foregroundView;

        private UILabel draftingLabel;

        private UILabel draftingValueLabel;

        private UIImage frontRiderImage;

        private UIImage backRiderImage;

        private UIRawImage gradientImage;

        /// <summary>
        /// At most one of these two animations is kept at a time, because Show clears hideAnimation
        /// and Hide clears showAnimation.
        /// </summary>
        private FloatAnimation showAnimation;

        private FloatAnimation hideAnimation;

        /// <summary>
        /// These three hold the last band passed to SetDraftingPositions, so repeated calls with
        /// the same band skip the texture rebuild. maxDraftingDistance also feeds SetDraftingValue.
        /// </summary>
        private float minDraftingDistance;

        private float maxDraftingDistance;

        private float bestDraftingDistance;

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            draftingLabel = LabelFactory.Create(transform, I18n.Training.Get("draftingIndicatorLabel"), 12, Fonts.WorkSansBold);
            // Labels are as tall as the strip left under the foreground, 60 − 40 = 20 pixels.
            draftingLabel.Size = new Vector2(DefaultSize.x / 2 - LabelsInsets.left, DefaultSize.y - ForegroundSize.y);
            draftingLabel.name = "draftingLabel";
            draftingLabel.Alignment = TextAnchor.MiddleLeft;
            draftingLabel.Color = Colors.White;

            draftingValueLabel = LabelFactory.Create(transform, 12, Fonts.DriveMonoExtraBold);
            draftingValueLabel.Size = new Vector2(DefaultSize.x / 2 - LabelsInsets.right, DefaultSize.y - ForegroundSize.y);
            draftingValueLabel.name = "draftingValueLabel";
            draftingValueLabel.Color = Colors.Green;
            draftingValueLabel.Alignment = TextAnchor.MiddleRight;

            foregroundView = Create<UIView>(transform);
            foregroundView.Size = ForegroundSize;
            foregroundView.SetCornerRadius(16);
            foregroundView.BackgroundColor = Colors.Black;

            gradientImage = CreateGradientImage(foregroundView.transform);
            gradientImage.name = "gradientImage";
            // The texture only varies alpha on white pixels, so this tint is what makes the bar
            // green.
            gradientImage.Color = Colors.Green;

            frontRiderImage = CreateRiderImage(foregroundView.transform);
            frontRiderImage.name = "frontRiderImage";

            backRiderImage = CreateRiderImage(foregroundView.transform);
            backRiderImage.name = "backRiderImage";

            Size = DefaultSize;
        }

        public void Show(bool animated = false)
        {
            // A pending fade-out is cancelled first, so it cannot keep lowering Alpha while this
            // fade-in runs.
            hideAnimation = null;
            VisibilityChangedAction?.Invoke();

            if (animated)
            {
                // A fade-in that is already running is left alone rather than restarted.
                if (showAnimation == null)
                {
                    // Duration scales with the alpha still missing: from Alpha 0.4 the fade takes
                    // (1 − 0.4) × 0.5 = 0.3 seconds.
                    float duration = (1 - Alpha) * AlphaAnimationDuration;
                    showAnimation = new FloatAnimation(Alpha, 1, duration);
                }
            }
            else
            {
                Alpha = 1;
                showAnimation = null;
            }
        }

        public void Hide(bool animated = false)
        {
            showAnimation = null;

            if (animated)
            {
                if (hideAnimation == null)
                {
                    // A fade-out takes Alpha × 0.5 seconds, so from Alpha 0.4 it lasts 0.2
                    // seconds.
                    float duration = Alpha * AlphaAnimationDuration;
                    hideAnimation = new FloatAnimation(Alpha, 0, duration);
                }
            }
            else
            {
                Alpha = 0;
                hideAnimation = null;
            }
        }

        public void SetDraftingValue(DraftingController draftingController, DraftingDisplayUnit displayUnit)
        {
            // Distance is passed to VTMath.Lerp with maxDraftingDistance and 0 as one range and 0
            // and 1 as the other. The result is the fraction that GetX turns into a pixel
            // position, and a NaN result hides the back rider.
            var backRiderValue = VTMath.Lerp(maxDraftingDistance, 0, 0, 1, draftingController.Distance);
            backRiderImage.Hidden = float.IsNaN(backRiderValue);

            if (backRiderImage.Hidden)
            {
                // Returning here also skips the value label, which keeps showing the previous
                // saving.
                return;
            }

            backRiderImage.Right = GetX(backRiderValue);

            // Watt shows the absolute saving through Units.FormatPower. Any other unit shows the
            // percentage truncated toward zero, so 12.7 becomes "12 %".
            draftingValueLabel.Text = displayUnit == DraftingDisplayUnit.Watt
                ? Units.FormatPower(draftingController.PowerSaving)
                : $"{((int)draftingController.PowerPercentSaving).ToString()} %";
        }

        public void SetDraftingPositions(float minDist, float maxDist, float bestDist)
        {
            // Values within Mathf.Epsilon count as unchanged, so an unchanged band allocates no
            // new Texture2D. Because the stored values start at 0, a first call with all three at
            // 0 also changes nothing.
            if (Math.Abs(minDist - minDraftingDistance) < Mathf.Epsilon &&
                Math.Abs(maxDist - maxDraftingDistance) < Mathf.Epsilon &&
                Math.Abs(bestDist - bestDraftingDistance) < Mathf.Epsilon)
            {
                return;
            }

            minDraftingDistance = minDist;
            maxDraftingDistance = maxDist;
            bestDraftingDistance = bestDist;

            // The converted best distance is passed as the texture's best argument and the
            // converted minimum distance as its max argument, with 0 as min.
            var min = VTMath.Lerp(maxDist, 0, 0, 1, bestDist);
            var max = VTMath.Lerp(maxDist, 0, 0, 1, minDist);
            gradientImage.Texture = CreateGradientTexture(0, max, min);
        }

        protected override void Update()
        {
            base.Update();

            // Both run every frame, but at most one of them has an animation to advance.
            UpdateShowAnimation();
            UpdateHideAnimation();
        }

        private void UpdateShowAnimation()
        {
            if (showAnimation == null)
            {
                return;
            }

            if (showAnimation.IsFinished)
            {
                showAnimation = null;
                return;
            }

            Alpha = (float)showAnimation.GetValue();
        }

        private void UpdateHideAnimation()
        {
            if (hideAnimation == null)
            {
                return;
            }

            if (hideAnimation.IsFinished)
            {
                hideAnimation = null;
                // An animated hide reports the visibility change only now, after the fade-out has
                // ended.
                VisibilityChangedAction?.Invoke();
                return;
            }

            Alpha = (float)hideAnimation.GetValue();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            foregroundView.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            // Track ends: with Width 200, GetX(0) is 40 and GetX(1) is 180, so the gradient spans
            // 140 pixels starting at x 40.
            var xMin = GetX(0);
            var xMax = GetX(1);

            // The front rider's right edge sits at the track end. The back rider's horizontal
            // position is set only by SetDraftingValue.
            frontRiderImage.Right = xMax;
            // Half the 40-pixel foreground, 20, centres the riders and the gradient vertically in
            // that strip.
            frontRiderImage.CenterY = foregroundView.Height / 2;

            backRiderImage.CenterY = foregroundView.Height / 2;

            gradientImage.Width = xMax - xMin;
            gradientImage.Left = xMin;
            gradientImage.CenterY = foregroundView.Height / 2;

            draftingLabel.Layout(0, 1, 0, 1, LabelsInsets.left, 0, 0, 0);
            draftingValueLabel.Layout(1, 1, 1, 1, 0, 0, LabelsInsets.right, 0);
        }

        private float GetX(float value)
        {
            var min = DefaultInsets.left + RiderImageSize.x;
            var max = Width - DefaultInsets.right;
            // Maps a fraction 0 to 1 onto the track, which runs from the left inset plus one rider
            // width to the right inset.
            return VTMath.Lerp(min, max, value);
        }

        private UIImage CreateRiderImage(Transform parent)
        {
            var image = UIRect.Create<UIImage>(parent);
            image.Size = RiderImageSize;
            image.Sprite = Resources.Load<Sprite>(RiderIconPath);
            image.Color = Colors.White;
            image.Tinted = true;
            return image;
        }

        private UIRawImage CreateGradientImage(Transform parent)
        {
            var image = UIRect.Create<UIRawImage>(parent);
            image.Height = RiderImageSize.y;
            image.Tinted = true;
            return image;
        }

        /// <summary>
        /// Builds a one-row texture with one pixel per track pixel. Alpha rises from 0 at min to 1
        /// at best, falls back to 0 at max, and is clamped to 0 outside that span.
        /// </summary>
        private Texture2D CreateGradientTexture(float min, float max, float best)
        {
            int width = (int)(GetX(1) - GetX(0));
            var texture = new Texture2D(width, 1);
            // Clamp stops edge pixels from wrapping to the opposite end when the row is stretched
            // over the image.
            texture.wrapMode = TextureWrapMode.Clamp;

            var pixels = texture.GetPixels();

            for (int i = 0; i < width; i++)
            {
                // j is the position along the row, from 0 to 1. With min 0, best 0.5 and max 0.8:
                // j 0.25 gives alpha 0.5, j 0.65 gives (0.8 − 0.65) / 0.3 = 0.5, and j 0.9 goes
                // negative and clamps to 0.
                float j = (float)i / (width - 1);

                if (j < best)
                {
                    j = (j - min) / (best - min);
                }
                else
                {
                    j = (max - j) / (max - best);
                }

                var alpha = Mathf.Clamp01(j);
                pixels[i] = new Color(1, 1, 1, alpha);
            }

            texture.SetPixels(pixels);
            // Apply uploads the edited pixels to the GPU; SetPixels alone only changes the CPU
            // copy.
            texture.Apply();
            return texture;
        }
    }
}
