namespace Sydenor.UI.Factories
{
    using PeldaRia.UI;
    using UnityEngine;

    /// <summary>
    /// Factory class for <see cref="UIScrollView"/> views.
    /// </summary>
    public static class ScrollViewFactory
    {
        /// <summary>
        /// Gets the scroll bar thickness.
        /// </summary>
        public const float ScrollbarThickness = 6;

        /// <summary>
        /// Create a new <see cref="UIScrollView"/> within the given parent's bounds.
        /// </summary>
        /// <param name="parent">The parent rect to create this scroll view within.</param>
        /// <returns>The created scroll view.</returns>
        public static UIScrollView Create(Transform parent)
        {
            var scrollView = UIRect.Create<UIScrollView>(parent);

            // ScrollbarFactory.SetStyle derives corner radius from each bar's Thickness, so
            // thickness is set first.
            scrollView.SetScrollbarThickness(ScrollbarThickness);
            SetStyle(scrollView);
            
            return scrollView;
        }

        /// <summary>
        /// Sets the style to the given scroll view.
        /// </summary>
        public static void SetStyle(UIScrollView scrollView)
        {
            // A null scroll view is ignored. ScrollbarFactory.SetStyle also ignores null bars.
            if (null == scrollView)
                return;

            ScrollbarFactory.SetStyle(scrollView.HorizontalScrollBar);
            ScrollbarFactory.SetStyle(scrollView.VerticalScrollBar);
        }
    }
}
