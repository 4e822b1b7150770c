/*
 * Draws a two-box time readout: an outlined box with the caption "time" or "eta", and a white box
 * with the time text. SetTimeType chooses caption, font sizes and height, and fixes the width from
 * a sample time string. So later UpdateValue calls only swap text and never change the size.
 */
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
    public class TimeValueView : UIView
    {
        private PeldaRia.UI.UIView timeBackground;
        private PeldaRia.UI.UILabel timeLabel;
        private PeldaRia.UI.UIView timeValueBackground;
        private PeldaRia.UI.UILabel timeValueLabel;

        const float HorizontalPadding = 12;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            // Time label
            timeBackground = UIRect.Create<UIView>(transform);
            timeBackground.BorderWidth = 1;
            timeBackground.BorderColor = Colors.Workouts.White;
            timeLabel = Factories.LabelFactory.Create(timeBackground.transform, 16, FontTypeFace.Proportional);
            timeLabel.Font = Fonts.Workouts.Roboto700;
            timeLabel.Color = Colors.Workouts.White;
            timeLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            // Time value label
            timeValueBackground = UIRect.Create<UIView>(transform);
            timeValueBackground.BackgroundColor = Colors.Workouts.White;
            timeValueLabel = Factories.LabelFactory.Create(timeValueBackground.transform, 16, FontTypeFace.Proportional);
            timeValueLabel.Font = Fonts.Workouts.Roboto900;
            timeValueLabel.Color = Colors.Workouts.Black;
            timeValueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
        }

        /// <summary>
        /// Actual gets height 36 and a 20-point value. Remaining gets height 32 and a 16-point
        /// value. Any other type keeps the current caption and height but is still measured.
        /// </summary>
        public void SetTimeType(TimeValuesViewController.TimeType timeType)
        {
            switch (timeType)
            {
                case TimeValuesViewController.TimeType.Actual:
                    timeLabel.Text = I18n.Workout.Get("time").ToUpper();
                    timeLabel.FontSize = 16;
                    timeValueLabel.FontSize = 20;
                    Height = 36;
                    break;
                case TimeValuesViewController.TimeType.Remaining:
                    timeLabel.Text = I18n.Workout.Get("eta").ToUpper();
                    timeLabel.FontSize = 16;
                    timeValueLabel.FontSize = 16;
                    Height = 32;
                    break;
            }

            timeLabel.TrimSize();
            // Measures the value label with the sample "00:00:00" and then puts the current text
            // back. The width comes from the sample, not from whatever time is showing.
            var value = timeValueLabel.Text;
            timeValueLabel.Text = "00:00:00";
            timeValueLabel.TrimSize();
            timeValueLabel.Text = value;
            // Two boxes, each with 12 of padding on both sides. With a caption 40 wide and a
            // sample 80 wide, the total is 40 + 80 + 48 = 168.
            Width = timeLabel.Width + timeValueLabel.Width + HorizontalPadding * 4;
        }

        public void UpdateValue(string value)
        {
            // No re-measuring here, so the width from SetTimeType stays while the digits change.
            timeValueLabel.Text = value;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Both boxes use the full Height, which SetTimeType set for the chosen type.
            timeBackground.Size = new Vector2(timeLabel.Width + HorizontalPadding * 2, Height);
            timeBackground.Position = Vector2.zero;
            timeLabel.Center = timeBackground.Size * 0.5f;
            
            timeValueBackground.Size = new Vector2(timeValueLabel.Width + HorizontalPadding * 2, Height);
            // The value box starts where the caption box ends.
            timeValueBackground.Position = timeBackground.Position + new Vector2(timeBackground.Width, 0);
            timeValueLabel.Center = timeValueBackground.Size * 0.5f;
        }
    }
}
