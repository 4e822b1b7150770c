/*
 * Draws a horizontal bar with a fixed rider icon at its right end and a second rider icon placed
 * along the bar by a value from 0 to 1. Behind them is a tinted gradient whose opacity peaks at
 * the best drafting position and fades to zero at min and max. SetDraftingPositions rebuilds the
 * gradient texture only when a position changes. Show and Hide fade Alpha through a FloatAnimation
 * advanced in Update, with a duration scaled to the remaining distance. VisibilityChangedAction
 * fires on Show and when a hide animation finishes, but not on an instant hide.
 */
using System;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using Sydenor.UI;
using UnityEngine;

namespace Sydenor.UI.Training
{
    public class DraftingIndicatorView : UIView
    {
        private const string RiderIconPath = "Images/Icons/icon-cyclist";
        private const float AplhaAnimationDuration = 0.5f;
        
        private readonly Vector2 DefaultSize = new Vector2(200, 40);
        private readonly Vector2 RiderImageSize = new Vector2(20, 18);
        private readonly Insets DefaultInsets = new Insets(20, 0, 20, 0);

        private UIImage frontRiderImage;
        private UIImage backRiderImage;
        private UIRawImage gradientImage;

        private FloatAnimation showAnimation;
        private FloatAnimation hideAnimation;

        private float minDraftingPosition;
        private float maxDraftingPosition;
        private float bestDraftingPosition;
        
        public Action VisibilityChangedAction { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black;
            SetCornerRadius(16);

            gradientImage = CreateGradientImage(transform);
            gradientImage.name = nameof(gradientImage);
            gradientImage.Color = Colors.Green;
            
            frontRiderImage = CreateRiderImage(transform);
            frontRiderImage.name = nameof(frontRiderImage);

            backRiderImage = CreateRiderImage(transform);
            backRiderImage.name = nameof(backRiderImage);

            Size = DefaultSize;
        }

        public void Show(bool animated = false)
        {
            // Drops any pending hide so the two fades never run together.
            hideAnimation = null;
            
            VisibilityChangedAction?.Invoke();

            if (animated)
            {
                // A show animation that is already running is kept, so repeated calls do not
                // restart the fade.
                if (showAnimation == null)
                {
                    // The duration is proportional to the distance left: from Alpha 0.4 it is 0.6
                    // × 0.5 = 0.3 seconds, so reversing mid-fade keeps the same speed.
                    float duration = (1 - Alpha) * AplhaAnimationDuration;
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
                    float duration = Alpha * AplhaAnimationDuration;
                    hideAnimation = new FloatAnimation(Alpha, 0, duration);
                }
            }
            else
            {
                Alpha = 0;
                hideAnimation = null;
            }
        }

        public void SetRiderPosition(float value)
        {
            // NaN hides the moving rider; any other value places its right edge at GetX(value).
            backRiderImage.Hidden = float.IsNaN(value);

            if (backRiderImage.Hidden)
            {
                return;
            }
            
            backRiderImage.Right = GetX(value);
        }

        public void SetDraftingPositions(float min, float max, float best)
        {
            // Exact equality skips allocating a new texture for unchanged positions; since the
            // fields start at zero, a first call with all zeros creates no texture.
            if (min == minDraftingPosition && max == maxDraftingPosition && best == bestDraftingPosition)
            {
                return;
            }

            minDraftingPosition = min;
            maxDraftingPosition = max;
            bestDraftingPosition = best;

            gradientImage.Texture = CreateGradientTexture(min, max, best);
        }

        protected override void Update()
        {
            base.Update();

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
                // Only the end of a hide animation reports the visibility change.
                hideAnimation = null;
                VisibilityChangedAction?.Invoke();
                return;
            }

            Alpha = (float)hideAnimation.GetValue();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float gradientLeft = GetX(0);
            float gradientRight = GetX(1f);

            frontRiderImage.Right = gradientRight;
            frontRiderImage.CenterY = Height / 2;

            backRiderImage.CenterY = Height / 2;

            // The gradient covers exactly GetX(0) to GetX(1), the same range the moving rider
            // uses.
            gradientImage.Width = gradientRight - gradientLeft;
            gradientImage.Left = gradientLeft;
            gradientImage.CenterY = Height / 2;
        }

        private float GetX(float value)
        {
            // The left bound adds the rider width because a value sets a rider's right edge. At
            // width 200, min = 20 + 20 = 40 and max = 180, so a value of 0.5 maps to 110.
            float min = DefaultInsets.left + RiderImageSize.x;
            float max = Width - DefaultInsets.right;
            return VTMath.Lerp(min, max, value);
        }

        private UIImage CreateRiderImage(Transform parent)
        {
            var riderImage = Create<UIImage>(parent);
            riderImage.Size = RiderImageSize;
            riderImage.Sprite = Resources.Load<Sprite>(RiderIconPath);
            riderImage.Color = Colors.White;
            riderImage.Tinted = true;
            return riderImage;
        }

        private UIRawImage CreateGradientImage(Transform parent)
        {
            var gradientImage = Create<UIRawImage>(parent);
            gradientImage.Height = RiderImageSize.y;
            gradientImage.Tinted = true;
            return gradientImage;
        }

        private Texture2D CreateGradientTexture(float min, float max, float best)
        {
            // The texture is one pixel high and as wide as the bar (140 at width 200), and the
            // image stretches it.
            int width = (int)(GetX(1) - GetX(0));
            Texture2D texture = new Texture2D(width, 1);
            // Clamp keeps the stretched edges from sampling the opposite side.
            texture.wrapMode = TextureWrapMode.Clamp;
            Color[] pixels = texture.GetPixels();

            for (int i = 0; i < width; i++)
            {
                // a is the pixel's position along the bar from 0 to 1. With min 0.2, best 0.5 and
                // max 0.9, a = 0.35 gives (0.35 − 0.2) / 0.3 = 0.5 and a = 0.7 gives (0.9 − 0.7) /
                // 0.4 = 0.5. Positions outside min and max go negative and clamp to 0.
                float a = (float)i / (width - 1);

                if (a < best)
                {
                    a = (a - min) / (best - min);
                }
                else
                {
                    a = (max - a) / (max - best);
                }

                float alpha = Mathf.Clamp01(a);
                // The pixels are white, so the image's tint supplies the color and the alpha
                // carries the gradient.
                pixels[i] = new Color(1, 1, 1, alpha);
            }

            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
