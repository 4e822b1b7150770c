/*
 * Draws a percentage badge: a 45°-rotated square gives the pointed left end, and a rounded bar
 * holds the number and a localized caption, with a white outline layer behind a coloured fill
 * layer. SetEffort sets the text and the fill colour, but it does not resize anything. The caller
 * must run TrimSize after SetEffort so the widths follow the new number.
 */
using System;
using Sydenor.UI.Workout.Training;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Training
{
    public class EffortViewLabel : UIRect
    {
        /// <summary>
        /// Full height of the badge. The diamond sizes and the width sums in TrimSize depend on it.
        /// </summary>
        const float ViewHeight = 40f;
        
        public void SetEffort(float effort)
        {
            // The cast truncates toward zero, so an effort of 0.955 shows "95%" and not "96%".
            valueLabel.Text = string.Format("{0}%", (int)(effort * 100));
            var diff = 0.20000002f;
            // The gradient position is the distance from 1 divided by diff, so both 0.9 and 1.1
            // give 0.1 / 0.2 = 0.5. An effort of exactly 1 gives 0, the start of the gradient.
            // Whatever GetLinearGradientColor does past 1 decides the colour for larger
            // deviations.
            var color = Graphics2DUtils.GetLinearGradientColor(Colors.Workouts.PowerGradient, Colors.Workouts.PowerGradientLocations, Mathf.Abs(1 - effort) / diff);
            // Arrow and bar get the same colour, so they read as one filled shape.
            foregroundArrow.BackgroundColor = color;
            foreground.BackgroundColor = color;
        }
        
        public void TrimSize()
        {
            // Sizes valueLabel to the text set by SetEffort. Calling this before SetEffort
            // measures the old number.
            valueLabel.TrimSize();
            Height = ViewHeight;
            // The outer width is 16 more than the white bar (28 against 12). The same 4 and 2
            // appear as offsets in LayoutChildren. Example: value 30 and caption 60 give Width
            // 124, background 108 and foreground 104.
            Width = 4 + valueLabel.Width + 2 + label.Width + 28;
            background.Width = 4 + valueLabel.Width + 2 + label.Width + 12;
            // Keeping the fill 4 narrower than the white bar leaves a white rim at its right end.
            foreground.Width = background.Width - 4;
        }
        
        UIView backgroundArrow;
        UIView background;
        UIView foregroundArrow;
        UIView foreground;
        UILabel valueLabel;
        UILabel label;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            RectTransform.pivot = new Vector2(0, 0.5f);
            
            // Background
            backgroundArrow = UIRect.Create<UIView>(transform);
            // A square with side ViewHeight/√2 has a diagonal of ViewHeight. Rotated 45°, it spans
            // the full 40-unit height as a diamond.
            backgroundArrow.Size = new Vector2(ViewHeight / Mathf.Sqrt(2f), ViewHeight / Mathf.Sqrt(2f));
            backgroundArrow.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            backgroundArrow.RectTransform.Rotate(0f, 0f, 45f);
            backgroundArrow.BackgroundColor = Colors.Workouts.White;
            backgroundArrow.name = "backgroundArrow";
            background = UIRect.Create<UIView>(transform);
            background.RectTransform.pivot = new Vector2(0, 0.5f);
            background.Size = new Vector2(100, ViewHeight);
            background.BackgroundColor = Colors.Workouts.White;
            // Only two of the four corners are rounded, so the left edge can meet the diamond
            // without a gap.
            background.CornerRadius = new Vector4(0, 4, 4, 0);
            background.name = "background";

            // Foreground
            foregroundArrow = UIRect.Create<UIView>(transform);
            // Two units smaller than the white diamond, so a thin white outline shows around the
            // coloured tip.
            foregroundArrow.Size = new Vector2(ViewHeight / Mathf.Sqrt(2f) - 2, ViewHeight / Mathf.Sqrt(2f) - 2);
            foregroundArrow.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            foregroundArrow.RectTransform.Rotate(0f, 0f, 45f);
            foregroundArrow.BackgroundColor = Colors.Workouts.Malachite;
            foregroundArrow.name = "foregroundArrow";
            foreground = UIRect.Create<UIView>(transform);
            foreground.RectTransform.pivot = new Vector2(0, 0.5f);
            // These starting sizes only last until TrimSize overwrites foreground's width.
            foreground.Size = new Vector2(background.Width - 3, 36f);
            foreground.BackgroundColor = Colors.Workouts.Malachite;
            foreground.CornerRadius = new Vector4(0, 4, 4, 0);
            foreground.name = "foreground";
            
            valueLabel = Factories.LabelFactory.Create(foreground.transform, 20, Fonts.Workouts.Roboto900);
            valueLabel.name = "valueLabel";
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            valueLabel.Color = Colors.Workouts.Black;
            label = Factories.LabelFactory.Create(foreground.transform, 16, Fonts.Workouts.Roboto900);
            label.name = "label";
            label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            label.Color = Colors.Workouts.Black;
            // The caption never changes after this, so it is measured once here. TrimSize then
            // reuses its width.
            label.Text = I18n.Workout.Get("effort").ToUpper();
            label.TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            backgroundArrow.Position = new Vector2(20, 20);
            background.Position = backgroundArrow.Position;
            // Shifted one unit right of the white diamond, so the smaller coloured diamond sits
            // inside the white one.
            foregroundArrow.Position = new Vector2(21, 20);
            foreground.Position = foregroundArrow.Position;
            // The 4 here matches the leading 4 in the TrimSize width sums.
            valueLabel.Layout(0, 0.5f, 0, 0.5f, 4, 0, 0, 0);
            // Lowering the caption's bottom by 1 relative to the larger number, and starting it 2
            // to the right, keeps the 2-unit gap counted in TrimSize.
            label.Bottom = valueLabel.Bottom - 1;
            label.Left = valueLabel.Right + 2;
        }
    }
}
