/*
 * Draws a one-row summary bar for one attribute: a bordered icon box, a white segment with the
 * average caption and value, and a black segment with the maximum caption and value, placed left
 * to right. UpdateValue re-measures the value labels only when their text changes and marks layout
 * as needed. TrimSize gives a total width equal to the sum of the three box widths that
 * LayoutChildren later computes.
 */
using Sydenor.Backend;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
    public class PerformanceValueView : UIView
    {
        const float HorizontalPadding = 12;
        const float HorizontalSpacing = 3;
        const float DefaultHeight = 36;

        UIView avgBackground;
        UIView iconBackground;
        UIView maxBackground;

        UILabel avgLabel, maxLabel;
        UILabel avgValueLabel, maxValueLabel;

        UIImage iconImage;
        const string PowerIconPath = "Images/Workouts/Icons/icon-power";
        const string HeartRateIconPath = "Images/Workouts/Icons/icon-hr";
        const string CadenceIconPath = "Images/Workouts/Icons/icon-cadence";

        /// <summary>
        /// Everything in Width except the icon box and the two value texts. It is computed once
        /// because the captions are fixed after Initialize.
        /// </summary>
        float fixedWidthBase;

        protected override void Initialize()
        {
            base.Initialize();

            // Icon
            iconBackground = UIRect.Create<UIView>(transform);
            iconBackground.BorderColor = Colors.Workouts.White;
            iconBackground.BorderWidth = 1;
            // Only the icon box gets a fixed size here. The two segment sizes are computed in each
            // layout pass.
            iconBackground.Size = new Vector2(40, DefaultHeight);
            iconImage = UIRect.Create<UIImage>(iconBackground.transform, "iconImage");
            iconImage.Size = new Vector2(16, 16);
            iconImage.PreserveAspect = true;

            // Average
            avgBackground = UIRect.Create<UIView>(transform);
            avgBackground.BackgroundColor = Colors.Workouts.White;
            
            avgLabel = Factories.LabelFactory.Create(avgBackground.transform, I18n.Workout.Get("avg").ToUpper() + ":", 16, Fonts.Workouts.Roboto500);
            avgLabel.TrimSize();
            avgLabel.Color = Colors.Workouts.Black;
            avgLabel.Alignment = TextAnchor.LowerCenter;
            avgLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            
            avgValueLabel = Factories.LabelFactory.Create(avgBackground.transform, 20, Fonts.Workouts.Roboto900);
            avgValueLabel.Color = Colors.Workouts.Black;
            avgValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            // Max
            maxBackground = UIRect.Create<UIView>(transform);
            maxBackground.BackgroundColor = Colors.Workouts.Black;
            
            maxLabel = Factories.LabelFactory.Create(maxBackground.transform, I18n.Workout.Get("max").ToUpper() + ":", 16, Fonts.Workouts.Roboto500);
            maxLabel.TrimSize();
            maxLabel.Color = Colors.Workouts.White;
            maxLabel.Alignment = TextAnchor.LowerCenter;
            maxLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            
            maxValueLabel = Factories.LabelFactory.Create(maxBackground.transform, 20, Fonts.Workouts.Roboto900);
            maxValueLabel.Color = Colors.Workouts.White;
            maxValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            // 6 is two HorizontalSpacing gaps and 48 is four HorizontalPadding margins, one per
            // segment side.
            fixedWidthBase = avgLabel.Width + maxLabel.Width + 6 + 48;
            Height = DefaultHeight;
        }
        
        /// <summary>
        /// Any attribute outside the three cases leaves the icon empty.
        /// </summary>
        public void SetAttribute(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Power:
                    iconImage.Sprite = Resources.Load<Sprite>(PowerIconPath);
                    break;
                case SydenorAttribute.HeartRate:
                    iconImage.Sprite = Resources.Load<Sprite>(HeartRateIconPath);
                    break;
                case SydenorAttribute.Cadence:
                    iconImage.Sprite = Resources.Load<Sprite>(CadenceIconPath);
                    break;
            }
        }

        public void UpdateValue(string avg, string max)
        {
            // Skipping unchanged text avoids re-measuring and relaying out on every one-second
            // refresh when the numbers stay the same.
            if (!avgValueLabel.Text.Equals(avg))
            {
                avgValueLabel.Text = avg;
                avgValueLabel.TrimSize();

                NeedsLayoutChildren = true;
            }

            if (!maxValueLabel.Text.Equals(max))
            {
                maxValueLabel.Text = max;
                maxValueLabel.TrimSize();

                NeedsLayoutChildren = true;
            }
        }

        public void TrimSize()
        {
            // Example: captions 40 and 40, values 30 and 35. Then fixedWidthBase is 134 and Width
            // is 134 + 40 + 30 + 35 = 239. The segments come to 97 and 102, plus the 40-wide icon
            // box.
            Width = fixedWidthBase + iconBackground.Width + avgValueLabel.Width + maxValueLabel.Width;
            Height = DefaultHeight;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            iconBackground.Position = Vector2.zero;
            iconImage.Center = iconBackground.Size * 0.5f;

            // Value text, caption, a 3-unit gap and 12 units of padding on each side.
            avgBackground.Size =
                new Vector2(avgValueLabel.Width + avgLabel.Width + HorizontalSpacing + HorizontalPadding * 2,
                    DefaultHeight);
            // Each segment starts where the previous box ends.
            avgBackground.Position = iconBackground.Position + new Vector2(iconBackground.Width, 0);
            avgValueLabel.CenterY = avgBackground.Height * 0.5f;
            // Places the caption's bottom FontSize/16 above the value's bottom, one unit at size
            // 16. It must run after the CenterY line above, which fixes the value label's bottom.
            avgLabel.Bottom = avgValueLabel.Bottom - avgLabel.FontSize * 0.0625f;
            // The value is pinned to the right margin and the caption to the left margin. The
            // width formula leaves exactly HorizontalSpacing between them.
            avgValueLabel.Right = avgBackground.Width - HorizontalPadding;
            avgLabel.Left = HorizontalPadding;

            maxBackground.Size =
                new Vector2(maxValueLabel.Width + maxLabel.Width + HorizontalSpacing + HorizontalPadding * 2,
                    DefaultHeight);
            maxBackground.Position = avgBackground.Position + new Vector2(avgBackground.Width, 0);
            maxValueLabel.CenterY = maxBackground.Height * 0.5f;
            maxLabel.Bottom = maxValueLabel.Bottom - maxLabel.FontSize * 0.0625f;
            maxValueLabel.Right = maxBackground.Width - HorizontalPadding;
            maxLabel.Left = HorizontalPadding;
        }
    }
}
