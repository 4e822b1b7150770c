using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// Check box with a label: a background box, a checkmark shown while on, and the text beside.
    /// </summary>
    public class UIToggle : UIView
    {
        private Toggle toggle;

        /// <summary>
        /// Gets the box.
        /// </summary>
        public UIView Background { get; private set; }

        /// <summary>
        /// Gets the checkmark inside the box, shown while on.
        /// </summary>
        public UIView Checkmark { get; private set; }

        /// <summary>
        /// Gets the label.
        /// </summary>
        public UILabel Label { get; private set; }

        /// <summary>
        /// Gets or sets the space between the box and the label.
        /// </summary>
        public float Space { get; set; }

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

        /// <summary>
        /// Sets the size to fit the box and the label.
        /// </summary>
        public void TrimSize()
        {
            Label.TrimSize();
            Width = Background.Width + Space + Label.Width;
            Height = Mathf.Max(Background.Height, Label.Height);
            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            Background = Create<UIView>(transform, "Background");
            Checkmark = Create<UIView>(Background.transform, "Checkmark");
            Checkmark.RaycastTarget = false;

            Label = Create<UILabel>(transform, "Label");
            Label.Alignment = TextAnchor.MiddleLeft;
            Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            Label.VerticalOverflow = VerticalWrapMode.Overflow;

            toggle = AddComponent<Toggle>();
            toggle.targetGraphic = Background.ImageComponent;
            toggle.graphic = Checkmark.ImageComponent;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            Background.Layout(0f, 0.5f, 0f, 0.5f);
            Checkmark.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            Label.Layout(0f, 0.5f, 0f, 0.5f, Background.Width + Space);
        }
    }
}
