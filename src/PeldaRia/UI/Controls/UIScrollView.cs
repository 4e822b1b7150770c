/*
 * Wraps Unity's ScrollRect in a view: Initialize builds a masked Viewport holding a Content rect,
 * plus horizontal and vertical UIScrollbar children, and then wires them into the ScrollRect.
 * Scroll position is given in pixels through ContentOffset, ContentOffsetX and ContentOffsetY.
 * These convert to and from the ScrollRect's normalized positions using how far Content overhangs
 * this view. The animated setters queue tweens through the inherited AddAnimation, which finds the
 * property by its string name and writes it on each Update, so those strings must match the
 * property names. ScrollTo uses GetTargetContentOffset to move only as far as needed to bring a
 * rectangle into view.
 */
using System;
using PeldaRia.UI.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// Provides UIScrollView = ScrollRect + UIView.
    /// Reflects all ScrollRect properties and its content viewport.
    /// Provides content UIRect for customizing.
    /// Provides horizontal and vertical scrollbars.
    /// </summary>
    public class UIScrollView : UIView
    {
        #region Fields
        /// <summary>
        /// Passed to ScrollRect.scrollSensitivity in Initialize, where it scales how far one wheel
        /// or trackpad step moves the content.
        /// </summary>
        private const int ScrollSensitivity = 40;

        public ScrollRect ScrollRectComponent { get; private set; }

        /// <summary>
        /// Last offset computed by ScrollTo; it is written before the move starts, so it holds the
        /// goal even while an animated scroll is still running.
        /// </summary>
        protected Vector2 targetContentOffset = new Vector2();
        #endregion

        #region Properties
        public UIView Viewport { get; private set; }

        public UIRect Content { get; private set; }

        public UIScrollbar HorizontalScrollBar { get; private set; }

        public UIScrollbar VerticalScrollBar { get; private set; }

        public bool Horizontal
        {
            get { return ScrollRectComponent.horizontal; }
            set { ScrollRectComponent.horizontal = value; }
        }

        public bool Vertical
        {
            get { return ScrollRectComponent.vertical; }
            set { ScrollRectComponent.vertical = value; }
        }

        public ScrollRect.MovementType MovementType
        {
            get { return ScrollRectComponent.movementType; }
            set { ScrollRectComponent.movementType = value; }
        }

        public float DecelerationRate
        {
            get { return ScrollRectComponent.decelerationRate; }
            set { ScrollRectComponent.decelerationRate = value; }
        }

        public float Elasticity
        {
            get { return ScrollRectComponent.elasticity; }
            set { ScrollRectComponent.elasticity = value; }
        }

        public ScrollRect.ScrollRectEvent OnValueChanged
        {
            get { return ScrollRectComponent.onValueChanged; }
            set { ScrollRectComponent.onValueChanged = value; }
        }

        public ScrollRect.ScrollbarVisibility HorizontalScrollBarVisibility
        {
            get { return ScrollRectComponent.horizontalScrollbarVisibility; }
            set { ScrollRectComponent.horizontalScrollbarVisibility = value; }
        }

        public ScrollRect.ScrollbarVisibility VerticalScrollBarVisibility
        {
            get { return ScrollRectComponent.verticalScrollbarVisibility; }
            set { ScrollRectComponent.verticalScrollbarVisibility = value; }
        }

        /// <summary>
        /// A NaN reading from ScrollRect is returned as 0, so the pixel offsets derived from it
        /// stay finite.
        /// </summary>
        public float HorizontalNormalizedPosition
        {
            get
            {
                var result = ScrollRectComponent.horizontalNormalizedPosition;
                if (!float.IsNaN(result))
                {
                    return result;
                }

                return 0;
            }

            set { ScrollRectComponent.horizontalNormalizedPosition = value; }
        }

        /// <summary>
        /// Unity counts 1 as the top of the content and 0 as the bottom; NaN is returned as 0, as
        /// on the horizontal axis.
        /// </summary>
        public float VerticalNormalizedPosition
        {
            get
            {
                var result = ScrollRectComponent.verticalNormalizedPosition;
                if (!float.IsNaN(result))
                {
                    return result;
                }

                return 0;
            }

            set { ScrollRectComponent.verticalNormalizedPosition = value; }
        }

        public Vector2 ContentOffset
        {
            get { return new Vector2(ContentOffsetX, ContentOffsetY); }
            set
            {
                ContentOffsetX = value.x;
                ContentOffsetY = value.y;
            }
        }

        /// <summary>
        /// Tweens both axes together from the current offset; a new ContentOffset animation
        /// replaces any unfinished one, because animations are keyed by property.
        /// </summary>
        public void SetContentOffsetAnimated(Vector2 contentOffset, float duration = 0.3F, Action completed = null)
        {
            var animation = new Vector2Animation(ContentOffset, contentOffset, duration, completed);
            AddAnimation("ContentOffset", animation);
        }

        /// <summary>
        /// Gets or sets the content offset X as [0..X].
        /// </summary>
        public float ContentOffsetX
        {
            get
            {
                // max is the scrollable range: with Content 1000 wide and this view 400 wide, max
                // is 600, so a normalized position of 0.5 reads as 300.
                var max = Mathf.Max(0, Content.Width - Width);
                return HorizontalNormalizedPosition * max;
            }

            set
            {
                // The offset is divided by the range and clamped, so 900 with max 600 pins to the
                // right end; when Content fits inside the view there is no range and the position
                // resets to 0.
                var max = Mathf.Max(0, Content.Width - Width);
                if (max > 0)
                {
                    HorizontalNormalizedPosition = Mathf.Clamp01(value / max);
                }
                else
                {
                    HorizontalNormalizedPosition = 0;
                }
            }
        }

        public void SetContentOffsetXAnimated(float contentOffsetX, float duration = 0.3F, Action completed = null)
        {
            // Each frame of the tween goes through the ContentOffsetX setter, so a target outside
            // the scrollable range ends clamped.
            var animation = new FloatAnimation(ContentOffsetX, contentOffsetX, duration, completed);
            AddAnimation("ContentOffsetX", animation);
        }

        /// <summary>
        /// Gets or sets the content offset Y as [0..Y].
        /// </summary>
        public float ContentOffsetY
        {
            get
            {
                var max = Mathf.Max(0, Content.Height - Height);
                // The vertical position is flipped to give an offset growing downward: with
                // Content 1000 tall and this view 400 tall, a position of 0.25 reads as 0.75 * 600
                // = 450.
                return (1.0f - VerticalNormalizedPosition) * max;
            }

            set
            {
                var max = Mathf.Max(0, Content.Height - Height);
                if (max > 0)
                {
                    VerticalNormalizedPosition = 1.0f - Mathf.Clamp01(value / max);
                }
                else
                {
                    // With no scrollable range, the content is pinned to the top rather than the
                    // bottom.
                    VerticalNormalizedPosition = 1;
                }
            }
        }

        public void SetContentOffsetYAnimated(float contentOffsetY, float duration = 0.3F, Action completed = null)
        {
            var animation = new FloatAnimation(ContentOffsetY, contentOffsetY, duration, completed);
            AddAnimation("ContentOffsetY", animation);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each bar applies the thickness across its own direction, so the horizontal bar gets a
        /// new Height and the vertical bar a new Width.
        /// </summary>
        public void SetScrollbarThickness(float thickness)
        {
            if (HorizontalScrollBar != null)
            {
                HorizontalScrollBar.Thickness = thickness;
            }

            if (VerticalScrollBar != null)
            {
                VerticalScrollBar.Thickness = thickness;
            }
        }

        public virtual void ScrollTo(Rect rect, bool animated = false)
        {
            // The visible window spans from ContentOffset to ContentOffset plus this view's size
            // in content coordinates, with y growing downward; rect must use the same coordinates,
            // and nothing moves if it already lies fully inside.
            float leftX = ContentOffsetX;
            float rightX = leftX + Width;
            float upperY = ContentOffsetY;
            float lowerY = upperY + Height;

            if (rect.xMin >= leftX && rect.xMax <= rightX && rect.yMin >= upperY && rect.yMax <= lowerY)
            {
                return;
            }

            targetContentOffset = GetTargetContentOffset(rect);

            if (animated)
            {
                SetContentOffsetAnimated(targetContentOffset);
            }
            else
            {
                ContentOffset = targetContentOffset;
            }
        }

        /// <summary>
        /// Scrolls to top.
        /// </summary>
        /// <param name="animated">True, if animated.</param>
        public void ScrollToTop(bool animated = false)
        {
            ScrollToY(0, animated);
        }

        /// <summary>
        /// Scrolls to bottom.
        /// </summary>
        /// <param name="animated">True, if animated.</param>
        public void ScrollToBottom(bool animated = false)
        {
            // When Content is shorter than the view, this target is negative; the ContentOffsetY
            // setter then finds no range and keeps the top in view.
            ScrollToY(Content.Height - Height, animated);
        }

        private void ScrollToY(float offset, bool animated = false)
        {
            if (animated)
            {
                SetContentOffsetYAnimated(offset);
            }
            else
            {
                ContentOffsetY = offset;
            }
        }

        /// <summary>
        /// Each axis moves only as far as needed: a rect starting before the window aligns its
        /// leading edge, and one ending past it aligns its trailing edge. For example, offset y
        /// 100, height 400 and rect y 550 to 600 give y = 600 - 400 = 200. The first branch wins,
        /// so a rect larger than the window that begins before it is aligned by its start.
        /// </summary>
        protected virtual Vector2 GetTargetContentOffset(Rect rect)
        {
            var result = ContentOffset;
            if (rect.xMin < result.x)
            {
                result.x = rect.xMin;
            }
            else if (rect.xMax > result.x + Width)
            {
                result.x = rect.xMax - Width;
            }

            if (rect.yMin < result.y)
            {
                result.y = rect.yMin;
            }
            else if (rect.yMax > result.y + Height)
            {
                result.y = rect.yMax - Height;
            }

            return result;
        }
        #endregion

        #region Initialization
        protected override void Initialize()
        {
            base.Initialize();

            // The mask graphic is hidden, so Content is clipped to the viewport without the mask
            // image being drawn.
            Viewport = Create<UIView>(transform, "Viewport");
            Viewport.MaskChildren = true;
            Viewport.MaskComponent.showMaskGraphic = false;

            Content = Create<UIRect>(Viewport.transform, "Content");

            // The bar is created with its default BottomToTop direction; switching it to
            // LeftToRight here means its later Thickness writes go to Height.
            HorizontalScrollBar = Create<UIScrollbar>(transform, "HorizontalScrollBar");
            HorizontalScrollBar.Direction = Scrollbar.Direction.LeftToRight;

            VerticalScrollBar = Create<UIScrollbar>(transform, "VerticalScrollBar");
            VerticalScrollBar.Direction = Scrollbar.Direction.BottomToTop;

            // The ScrollRect is added only after the viewport, content and bars exist, because
            // their RectTransforms and Scrollbar components are assigned to it below.
            ScrollRectComponent = AddComponent<ScrollRect>();
            ScrollRectComponent.scrollSensitivity = ScrollSensitivity;
            ScrollRectComponent.viewport = Viewport.RectTransform;
            ScrollRectComponent.content = Content.RectTransform;

            ScrollRectComponent.horizontalScrollbar = HorizontalScrollBar.ScrollbarComponent;
            ScrollRectComponent.horizontalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            ScrollRectComponent.verticalScrollbar = VerticalScrollBar.ScrollbarComponent;
            ScrollRectComponent.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;

            // Reapplied after the directions are set: the bars' own Initialize sized both while
            // they were vertical, so only this call gives the horizontal bar its Height.
            SetScrollbarThickness(UIScrollbar.DefaultThickness);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Runs when NeedsLayoutChildren is set, such as after this view's size changes.
            // Layout(0, 1, 0, 1) puts the horizontal bar at x 0 and y equal to the parent height
            // minus its scaled height, along the bottom edge. Layout(1, 0, 1, 0) puts the vertical
            // bar against the right edge at top 0. The bars' lengths are not set here.
            if (HorizontalScrollBar != null)
            {
                HorizontalScrollBar.Layout(0, 1, 0, 1);
            }

            if (VerticalScrollBar != null)
            {
                VerticalScrollBar.Layout(1, 0, 1, 0);
            }
        }
        #endregion
    }
}
