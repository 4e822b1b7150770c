namespace Sydenor.UI.Factories
{
    using Common;
    using PeldaRia.UI;
    using UnityEngine;

    /// <summary>
    /// Factory class for <see cref="UIScrollbar"/> views.
    /// </summary>
    public static class ScrollbarFactory
    {
        /// <summary>
        /// Gets the thickness of the scroll bar.
        /// </summary>
        public const float ScrollbarThickness = 6;

        /// <summary>
        /// Create a new <see cref="UIScrollbar"/> within the given parent's bounds.
        /// </summary>
        /// <param name="parent">The parent rect to create this scrollbar within.</param>
        /// <returns>The created scroll bar.</returns>
        public static UIScrollbar Create(Transform parent)
        {
            var scrollbar = UIRect.Create<UIScrollbar>(parent);

            // Set before SetStyle, because the corner radius is half the thickness: 6 gives 3.
            scrollbar.Thickness = ScrollbarThickness;
            SetStyle(scrollbar);
            scrollbar.AddComponent<MouseOverPointer>();

            return scrollbar;
        }

        /// <summary>
        /// Sets the style to the given scroll bar.
        /// </summary>
        public static void SetStyle(UIScrollbar scrollbar)
        {
            // A null scrollbar is ignored, so scroll views without one of their bars can still be
            // styled.
            if (null == scrollbar)
                return;

            // Half the thickness gives fully rounded ends. Restyling after changing Thickness
            // recomputes it.
            var cornerRadius = scrollbar.Thickness / 2;

            scrollbar.BackgroundColor = Colors.White5;
            scrollbar.SetCornerRadius(cornerRadius);

            scrollbar.Handle.BackgroundColor = Colors.White20;
            scrollbar.Handle.SetCornerRadius(cornerRadius);
        }
    }
}
