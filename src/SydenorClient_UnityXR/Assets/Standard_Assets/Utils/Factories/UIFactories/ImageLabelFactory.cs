/*
 * Creates UIImageLabel controls through four Create overloads that all end in the one taking an
 * explicit Font. The typeface overloads resolve a font with Fonts.GetFont first, and the short
 * overloads pass a null sprite and null text. The final overload sets only the parts that are
 * non-null, styles the label, and trims the control to its content.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.Factories
{

    public static class ImageLabelFactory
    {

        public static UIImageLabel Create(Transform parent, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            return Create(parent, null, null, fontSize, typeFace);
        }

        public static UIImageLabel Create(Transform parent, int fontSize, Font font)
        {
            return Create(parent, null, null, fontSize, font);
        }

        public static UIImageLabel Create(
            Transform parent,
            Sprite sprite,
            string text,
            int fontSize = 16,
            FontTypeFace typeFace = FontTypeFace.Proportional
        )
        {
            var font = Fonts.GetFont(fontSize, typeFace);
            return ImageLabelFactory.Create(
                parent,
                sprite,
                text,
                fontSize,
                font
            );
        }

        public static UIImageLabel Create(
            Transform parent,
            Sprite sprite,
            string text,
            int fontSize,
            Font font
        )
        {
            var imageLabel = UIRect.Create<UIImageLabel>(parent, null);
            // A null text or sprite leaves the control's own value in place instead of clearing
            // it.
            if (text != null) {
                imageLabel.Text = text;
            }
            if (sprite != null) {
                imageLabel.Sprite = sprite;
            }
            // Styling comes before TrimSize, so the trimmed size is measured with the final font
            // and font size.
            LabelFactory.SetStyle(imageLabel.Label, fontSize, font);
            imageLabel.TrimSize();
            return imageLabel;
        }

    }



}
