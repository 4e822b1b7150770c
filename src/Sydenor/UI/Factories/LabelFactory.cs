namespace Sydenor.UI.Factories
{
    using PeldaRia.UI;
    using UnityEngine;

    /// <summary>
    /// Factory class for <see cref="UILabel"/> views.
    /// </summary>
    public static class LabelFactory
    {
        /// <summary>
        /// The default color of labels.
        /// </summary>
        public static readonly Color DefaultColor = Colors.White;

        /// <summary>
        /// The default font style.
        /// </summary>
        public const FontStyle DefaultFontStyle = FontStyle.Normal;

        /// <summary>
        /// Create a new <see cref="UILabel"/> within the given parent's bounds using default values.
        /// </summary>
        /// <param name="parent">The parent rect to create the label within.</param>
        /// <param name="fontSize">The font size of the label.</param>
        /// <param name="fontTypeFace">The type face of the label.</param>
        /// <returns>The created label.</returns>
        public static UILabel Create(Transform parent, int fontSize = 16, FontTypeFace fontTypeFace = FontTypeFace.Proportional)
        {
            // Null text leaves the label's own default text in place.
            return Create(parent, null, fontSize, fontTypeFace);
        }
        
        /// <summary>
        /// Create a new <see cref="UILabel"/> within the given parent's bounds using default values.
        /// </summary>
        /// <param name="parent">The parent rect to create the label within.</param>
        /// <param name="fontSize">The font size of the label.</param>
        /// <param name="font">The font of the label.</param>
        /// <returns>The created label.</returns>
        public static UILabel Create(Transform parent, int fontSize, Font font)
        {
            return Create(parent, null, fontSize, font);
        }

         /// <summary>
        /// Create a new <see cref="UILabel"/> within the given parent's bounds using default values.
        /// </summary>
        /// <param name="parent">The parent rect to create the label within.</param>
        /// <param name="text">The text of the label.</param>
        /// <param name="fontSize">The font size of the label.</param>
        /// <param name="typeFace">The type face of the label.</param>
        /// <returns>The created label.</returns>
        public static UILabel Create(Transform parent, string text, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            // The font is chosen from both size and typeface, so one size can map to different
            // fonts.
            var font = Fonts.GetFont(fontSize, typeFace);
            return Create(parent, text, fontSize, font);
        }

        /// <summary>
        /// Create a new <see cref="UILabel"/> within the given parent's bounds using default values.
        /// </summary>
        /// <param name="parent">The parent rect to create the label within.</param>
        /// <param name="text">The text of the label.</param>
        /// <param name="fontSize">The font size of the label.</param>
        /// <param name="font">The font of the label.</param>
        /// <returns>The created label.</returns>
        public static UILabel Create(Transform parent, string text, int fontSize, Font font)
        {
            var label = UIRect.Create<UILabel>(parent);

            // Only null skips the assignment. An empty string is still assigned.
            if (null != text)
            {
                label.Text = text;
            }

            label.Color = DefaultColor;
            SetStyle(label, fontSize, font);
            // SetStyle does not touch alignment, so alignment is set separately.
            label.Alignment = TextAnchor.MiddleCenter;
            // Trims last so the size fits the final text, font and size. Callers that set Size
            // afterwards replace it.
            label.TrimSize();

            return label;
        }

        /// <summary>
        /// Sets the normal (default) style to the given label.
        /// </summary>
        public static void SetStyle(UILabel label, int fontSize = 16, FontTypeFace typeFace = FontTypeFace.Proportional)
        {
            var font = Fonts.GetFont(fontSize, typeFace);

            SetStyle(label, fontSize, font);
        }

        /// <summary>
        /// Sets the normal (default) style to the given label.
        /// </summary>
        public static void SetStyle(UILabel label, int fontSize, Font font)
        {
            // Resets color to DefaultColor. Callers that want another color must set it after this
            // call.
            label.Color = DefaultColor;
            label.Font = font;
            label.FontSize = fontSize;
            label.FontStyle = DefaultFontStyle;
        }

        /// <summary>
        /// Labels specific to Workouts app.
        /// </summary>
        public static class Workouts
        {
            /// <summary>
            /// Set the Workouts title style.
            /// </summary>
            public static void SetDialogTitleStyle(UILabel label)
            {
                // The Workouts styles leave FontStyle unchanged from whatever the label already
                // had.
                label.Color = Colors.Workouts.White;
                label.Font = Fonts.Workouts.BarlowCondensed400;
                label.FontSize = 32;
                label.Alignment = TextAnchor.MiddleLeft;
            }

            /// <summary>
            /// Set the Workouts message style.
            /// </summary>
            public static void SetDialogMessageStyle(UILabel label)
            {
                label.Color = Colors.Workouts.Light;
                label.Font = Fonts.Workouts.Roboto400;
                label.FontSize = 16;
                label.Alignment = TextAnchor.MiddleLeft;
            }
        }
    }
}
