namespace Sydenor.UI.Factories
{
    using Common;
    using PeldaRia.UI;
    using UnityEngine;

    /// <summary>
    /// Factory class for <see cref="UIToggle"/> views.
    /// </summary>
    public static class ToggleFactory
    {
        /// <summary>
        /// The size of the background.
        /// </summary>
        public static readonly Vector2 BackgroundSize = new Vector2(30, 30);

        /// <summary>
        /// The size of the checkmark.
        /// </summary>
        public static readonly Vector2 CheckmarkSize = new Vector2(20, 20);

        /// <summary>
        /// The corner radius of the toggle's background.
        /// </summary>
        public const float BackgroundCornerRadius = 8;

        /// <summary>
        /// The corner radius of the checkmark.
        /// </summary>
        public const float CheckmarkCornerRadius = 5;

        /// <summary>
        /// The space between the checkmark and label.
        /// </summary>
        public const float Space = 20;

        /// <summary>
        /// Create a new <see cref="UIToggle"/> within the given parent's bounds.
        /// </summary>
        /// <param name="parent">The parent rect to create this toggle within.</param>
        /// <param name="text">The text of the toggle.</param>
        /// <returns>The created toggle.</returns>
        public static UIToggle Create(Transform parent, string text)
        {
            var toggle = UIRect.Create<UIToggle>(parent);

            toggle.Text = text;
            SetStyle(toggle);
            // Trims after the text and style are set, so the size fits both.
            toggle.TrimSize();
            toggle.AddComponent<MouseOverPointer>();

            return toggle;
        }
        /// <summary>
        /// Applies no styling. Size and colors stay at the UISwitch defaults.
        /// </summary>
        public static UISwitch CreateSwitch(Transform parent, string name = null)
        {
            var toggle = UIRect.Create<UISwitch>(parent, name);
            toggle.AddComponent<MouseOverPointer>();
            return toggle;
        }
        public static UISwitch CreateNewSwitch(Transform parent)
        {
            var toggle = CreateSwitch(parent);
            // A radius of 12 is half of the 24 height, giving fully rounded ends.
            toggle.Size = new Vector2(42f, 24f);
            toggle.SetCornerRadius(12f);
            // This reuses Space (20), so the handle leaves 2 above and below: (24 - 20) / 2.
            // Changing Space also resizes the handle.
            toggle.Handle.Size = new Vector2(Space ,Space ); 
            return toggle;        
        }
        /// <summary>
        /// Sets the style to the given toggle.
        /// </summary>
        public static void SetStyle(UIToggle toggle)
        {
            toggle.Background.Size = BackgroundSize;
            toggle.Background.SetCornerRadius(BackgroundCornerRadius);
            toggle.Background.BackgroundColor = Colors.White;

            toggle.Checkmark.Size = CheckmarkSize;
            toggle.Checkmark.SetCornerRadius(CheckmarkCornerRadius);
            toggle.Checkmark.BackgroundColor = Colors.Black;

            LabelFactory.SetStyle(toggle.Label);
            // The same Space constant also sets the switch handle size in CreateNewSwitch.
            toggle.Space = Space;
        }
    }
}
