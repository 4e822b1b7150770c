/*
 * Transparent pill-shaped button for the route sort bar; its label and icon turn yellow when
 * selected and white when not. SetLabel shrinks the label to its text when the text fits the
 * target width. Otherwise it fixes the label at that width and 23 px high and lets the text wrap
 * and best-fit.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Filter
{
    public class FilterButton : UIButton
    {
        protected override void Initialize()
        {
            base.Initialize();

            this.BackgroundColor = Colors.Clear;
            LabelFactory.SetStyle(this.Label, 19, FontTypeFace.Proportional);
            this.AddComponent<MouseOverPointer>();

            if (PeldaRia.BuildConfig.IsAndroid)
            {
                this.Label.FontSize = 16;
            }

            SetSelected(false);
        }

        public void SetLabel(string label, float targetWidth = 72f)
        {
            this.Label.Text = label;

            // For example, with the default target of 72 px, a 60 px text is trimmed to 60 px,
            // while a 90 px text gets the fixed best-fit box.
            if (this.Label.GetTrimmedSize().x <= targetWidth)
            {	
                this.Label.TrimSize();
            }
            else
            {
                this.Label.Size = new Vector2(targetWidth, 23);
                this.Label.ResizeTextForBestFit = true;
                this.Label.VerticalOverflow = VerticalWrapMode.Truncate;
                this.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            }
        }

        public void SetSelected(bool selected)
        {
            this.Label.Color = selected ? Colors.Yellow : Colors.White;
            this.Image.Color = selected ? Colors.Yellow : Colors.White;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // A radius of half the shorter side makes pill ends. A 150 by 44 button gets 22.
            this.CornerRadius = Vector4.one * System.Math.Min(this.Width, this.Height) * 0.5f;
        }
    }
}
