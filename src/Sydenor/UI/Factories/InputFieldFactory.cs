namespace Sydenor.UI.Factories
{
    using Common;
    using PeldaRia.UI;
    using UnityEngine;

    /// <summary>
    /// Factory class for <see cref="UIInputField"/> views.
    /// </summary>
    public static class InputFieldFactory
    {
        /// <summary>
        /// Gets the insets of the text field.
        /// </summary>
        public static readonly Insets Insets = new Insets(20, 6, 20, 6);

        /// <summary>
        /// The height of the input field in <see cref="InputFieldSize.Small"/> size.
        /// </summary>
        public const float SmallHeight = 30;

        /// <summary>
        /// The height of the input field in <see cref="InputFieldSize.Plain"/> size.
        /// </summary>
        public const float PlainHeight = 44;

        /// <summary>
        /// The height of the input field in <see cref="InputFieldSize.Large"/> size.
        /// </summary>
        public const float LargeHeight = 60;

        /// <summary>
        /// The default width of the input field.
        /// </summary>
        public const float DefaultWidth = 225;

        /// <summary>
        /// The corner radius of the input field.
        /// </summary>
        public const float CornerRadius = float.MaxValue;

        /// <summary>
        /// Create a new <see cref="UIInputField"/> within the given parent's bounds. The input field is laid out
        /// using the given options and is returned.
        /// </summary>
        /// <param name="parent">The parent rect to create the input field within.</param>
        /// <param name="size">The size of the input field.</param>
        /// <param name="alignment">The alignment of the labels in the input field.</param>
        /// <returns>The created input field.</returns>
        public static UIInputField Create(Transform parent, InputFieldSize size = InputFieldSize.Plain,
            TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            var inputField = UIRect.Create<UIInputField>(parent);

            BaseSetup(inputField, size, alignment);

            return inputField;
        }

        /// <summary>
        /// Creates a new <see cref="UIErrorHighlightedInputField"/> that highlights errors in red.
        /// </summary>
        /// <param name="parent">The parent rect to create the input field within.</param>
        /// <param name="size">The size of the input field.</param>
        /// <param name="alignment">The alignment of the labels in the input field.</param>
        /// <returns>The created input field.</returns>
        public static UIErrorHighlightedInputField CreateErrorHighlighted(Transform parent, InputFieldSize size = InputFieldSize.Plain,
            TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            var inputField = UIRect.Create<UIErrorHighlightedInputField>(parent);

            BaseSetup(inputField, size, alignment);

            return inputField;
        }

        /// <summary>
        /// Sets the style to the input field in the given size.
        /// </summary>
        /// <param name="inputField">The input field to style.</param>
        /// <param name="size">The size of the input field.</param>
        /// <param name="alignment">The alignment of the labels.</param>
        public static void SetStyle(UIInputField inputField, InputFieldSize size = InputFieldSize.Plain,
            TextAnchor alignment = TextAnchor.MiddleLeft)
        {
            inputField.BackgroundColor = Colors.White;
            inputField.CaretWidth = 2;
            inputField.AlwaysShowPlaceholder = true;

            // Font size follows the same size value as height: Small is 14 in 30, Plain 16 in 44,
            // Large 19 in 60.
            var fontSize = GetFontSize(size);

            // LabelFactory.SetStyle resets Color to white, so the colors are set after it.
            LabelFactory.SetStyle(inputField.Label, fontSize, Fonts.WorkSansBold);
            inputField.Label.Color = Colors.Black;
            inputField.Label.Alignment = alignment;

            LabelFactory.SetStyle(inputField.Placeholder, fontSize, Fonts.WorkSansBold);
            inputField.Placeholder.Color = Colors.Gray;
            inputField.Placeholder.Alignment = alignment;

            inputField.Insets = Insets;
            // The same radius is shared by every field styled here, whatever its height.
            inputField.SetCornerRadius(CornerRadius);
        }

        /// <summary>
        /// Set the default values to a created <see cref="UIInputField"/>.
        /// </summary>
        private static void BaseSetup(UIInputField inputField, InputFieldSize size, TextAnchor alignment)
        {
            // Width is always 225 whatever the size value; only the height varies.
            inputField.Width = DefaultWidth;
            inputField.Height = GetHeight(size);
            SetStyle(inputField, size, alignment);
            // Both Create variants go through here, so plain and error-highlighted fields get
            // identical setup.
            inputField.AddComponent<MouseOverPointer>();
        }

        /// <summary>
        /// Gets the height for the given <see cref="InputFieldSize"/>.
        /// </summary>
        public static float GetHeight(InputFieldSize size)
        {
            switch (size)
            {
                case InputFieldSize.Plain:
                    return PlainHeight;
                case InputFieldSize.Small:
                    return SmallHeight;
                case InputFieldSize.Large:
                    return LargeHeight;
                // Unknown size values fall back to Plain. GetFontSize does the same with 16, so
                // height and font always agree.
                default:
                    return PlainHeight;
            }
        }

        /// <summary>
        /// Gets the font size for the input field.
        /// </summary>
        public static int GetFontSize(InputFieldSize size)
        {
            switch (size)
            {
                case InputFieldSize.Plain:
                    return 16;
                case InputFieldSize.Small:
                    return 14;
                case InputFieldSize.Large:
                    return 19;
                default:
                    return 16;
            }
        }


        /// <summary>
        /// Workouts-specific input field factory.
        /// </summary>
        public static class Workouts
        {
            /// <summary>
            /// Creates a UI input field.
            /// </summary>
            public static UIInputField Create(Transform parent)
            {
                // Unlike Create, no width or height is set here; the caller sizes the field.
                var input = UIRect.Create<UIInputField>(parent);
                input.AddComponent<MouseOverPointer>();
                // This resolves to Workouts.SetStyle, the nearer scope, not the outer SetStyle
                // with its defaults.
                SetStyle(input);
                return input;
            }

            /// <summary>
            /// Sets the Workouts style for the given input.
            /// </summary>
            public static void SetStyle(UIInputField input)
            {
                input.SetCornerRadius(8);
                input.BackgroundColor = Colors.Workouts.White8;
                input.CaretWidth = 1;

                LabelFactory.SetStyle(input.Label, 18, Fonts.Workouts.Roboto500);
                input.Label.Color = Colors.Workouts.White;
                input.Label.Alignment = TextAnchor.MiddleLeft;

                LabelFactory.SetStyle(input.Placeholder, 18, Fonts.Workouts.Roboto500);
                input.Placeholder.Color = Colors.Workouts.White24;
                input.Placeholder.Alignment = TextAnchor.MiddleLeft;

                input.Insets = new Insets(24, 16, 24, 16);

                // Border width starts at 0, so the border stays hidden until the field is
                // selected.
                input.BorderColor = Colors.Workouts.White24;
                input.BorderWidth = 0;

                // These are assigned, not added. Styling the same field again replaces any actions
                // set before.
                input.InputSelectedAction = () =>
                {
                    input.BorderWidth = 1;
                };
                input.InputDeselectedAction = () =>
                {
                    input.BorderWidth = 0;
                };
            }
        }
    }
}
