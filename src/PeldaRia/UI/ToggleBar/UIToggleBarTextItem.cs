/*
 * Gives a toggle bar item a centered, non-wrapping text label. Setting the text asks for a new
 * layout. Reading ContentWidth returns the label's trimmed width, which the bar uses when it sizes
 * its items.
 */
using UnityEngine;

namespace PeldaRia.UI.ToggleBar
{
    /// <summary>
    /// Item of a <see cref="UIToggleBar"/> that shows a text.
    /// </summary>
    public class UIToggleBarTextItem : UIToggleBarItem
    {
        /// <summary>
        /// Gets the label.
        /// </summary>
        public UILabel Label { get; private set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get
            {
                return Label.Text;
            }

            set
            {
                Label.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public override float ContentWidth
        {
            get
            {
                // The label is trimmed first so the width follows the current text and not its
                // size from the last layout.
                Label.TrimSize();
                return Label.Width;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            Label = Create<UILabel>(transform, "Label");
            Label.Alignment = TextAnchor.MiddleCenter;
            Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            Label.VerticalOverflow = VerticalWrapMode.Overflow;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Label.TrimSize();
            Label.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            // The base layout can move the border to the end, so the label is put last afterwards
            // to stay drawn above the border, background and foreground.
            Label.SetAsLastSibling();
        }
    }
}
