namespace Sydenor.UI.Factories
{
    using Common;
    using PeldaRia.UI;
    using PeldaRia.UI.ToggleBar;
    using UnityEngine;

    /// <summary>
    /// Factory class for <see cref="UIToggleBar"/> views.
    /// </summary>
    public static class ToggleBarFactory
    {
        /// <summary>
        /// The height of the toggle bar.
        /// </summary>
        public const float Height = 44;

        /// <summary>
        /// The inset of the toggle bar.
        /// </summary>
        public const float Inset = 20;

        /// <summary>
        /// Gets the corner radius of the toggle bar.
        /// </summary>
        public const float CornerRadius = float.MaxValue;

        /// <summary>
        /// Create a new <see cref="UIToggleBar"/> within the given parent's bounds.
        /// </summary>
        /// <param name="parent">The parent rect to create the toggle bar within.</param>
        /// <param name="texts">The strings to add to the toggle bar.</param>
        /// <returns>The created toggle bar.</returns>
        public static UIToggleBar Create(Transform parent, params string[] texts)
        {
            var toggleBar = UIRect.Create<UIToggleBar>(parent);
            
            // Registered before AddTextItems so the initial items are styled too, as are any added
            // later.
            toggleBar.OnItemAdded.AddListener((UIToggleBarItem item) =>
            {
                item.Background.BackgroundColor = Colors.Black;
                item.Foreground.BackgroundColor = Colors.Blue;

                // Only text items get the label style. Other item kinds get just the colors.
                if (item is UIToggleBarTextItem textItem)
                {
                    LabelFactory.SetStyle(textItem.Label);
                }
            });

            toggleBar.AddTextItems(texts);

            toggleBar.Height = Height;

            SetStyle(toggleBar);
            // Runs after items are added and Inset is set.
            toggleBar.SetPreferredWidth();
            toggleBar.AddComponent<MouseOverPointer>();
            
            return toggleBar;
        }

        /// <summary>
        /// Set default style to the toggle bar.
        /// </summary>
        public static void SetStyle(UIToggleBar toggleBar)
        {
            toggleBar.Inset = Inset;
            toggleBar.SetCornerRadius(CornerRadius);
            // Keeps the items inside the bar's rounded shape.
            toggleBar.MaskChildren = true;
        }
    }
}
