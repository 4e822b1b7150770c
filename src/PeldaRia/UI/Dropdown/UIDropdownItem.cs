/*
 * One row of a dropdown: a white view with a left-aligned label and a Toggle whose target graphic
 * is the view's own image. Every toggle change is re-raised as OnValueChanged carrying the item
 * itself, which the owning dropdown listens to. A checkmark view is created only when Checkmark is
 * first read. It then becomes the toggle's graphic, and layout shifts the label to the right of it
 * by Space.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using PeldaRia;

namespace PeldaRia.UI.Dropdown
{
    public class UIDropdownItem : UIView
    {
        /// <summary>
        /// Fires on every toggle change, on or off; listeners read IsOn to tell which.
        /// </summary>
        public DropdownItemEvent OnValueChanged = new DropdownItemEvent();

        public const float DefaultSpace = 10;
        public const float DefaultLeftInset = 10;
        public const float DefaultRightInset = 10;
        public const float DefaultCheckmarkWidth = 10;
        public const float DefaultCheckmarkHeight = 10;

        /// <summary>
        /// Stays null until the Checkmark property is read. LayoutChildren tests this field rather
        /// than the property, so layout never creates it.
        /// </summary>
        protected UIView checkmark;

        public Toggle ToggleComponent { get; private set; }
        public UIView Checkmark
        {
            get
            {
                if (checkmark == null)
                {
                    checkmark = Create<UIView>(transform, "Checkmark");
                    checkmark.BackgroundColor = Color.black;
                    checkmark.Size = new Vector2(DefaultCheckmarkWidth, DefaultCheckmarkHeight);
                    // Unity's Toggle shows or hides its graphic according to isOn, so the
                    // checkmark tracks the item's state.
                    ToggleComponent.graphic = checkmark.ImageComponent;
                }
                return checkmark;
            }
        }
        public UILabel Label { get; private set; }

        public string Text
        {
            get { return Label.Text; }
            set { Label.Text = value; }
        }
        public float Space { get; set; }
        public float LeftInset { get; set; }
        public float RightInset { get; set; }
        /// <summary>
        /// Assigning a different value through the Toggle fires onValueChanged, so the change
        /// reaches OnValueChanged and the owning dropdown.
        /// </summary>
        public bool IsOn
        {
            get { return ToggleComponent.isOn; }
            set { ToggleComponent.isOn = value; }
        }
        public ToggleGroup Group
        {
            get { return ToggleComponent.group; }
            set { ToggleComponent.group = value; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Color.white;

            Label = Create<UILabel>(transform, "Label");
            Label.Text = "Item";
            Label.Alignment = TextAnchor.MiddleLeft;
            Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
            Label.VerticalOverflow = VerticalWrapMode.Truncate;

            ToggleComponent = AddComponent<Toggle>();
            ToggleComponent.targetGraphic = ImageComponent;
            ToggleComponent.onValueChanged.AddListener(OnItemValueChanged);

            Space = DefaultSpace;
            LeftInset = DefaultLeftInset;
            RightInset = DefaultRightInset;
        }

        /// <summary>
        /// With width 160 and a 10-wide checkmark at left 10, the checkmark's right edge is 20 and
        /// the label starts at 30 with width 160 − 30 − 10 = 120. Without a checkmark the label
        /// starts at 10 with width 140.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            float left = LeftInset;
            if (checkmark != null)
            {
                Checkmark.Layout(0, 0.5f, 0, 0.5f, left, 0, 0, 0);
                left = Checkmark.Right + Space;
            }

            Label.TrimSize();
            Label.Width = Width - left - RightInset;
            Label.Layout(0, 0.5f, 0, 0.5f, left, 0, 0, 0);
        }

        /// <summary>
        /// The bool is ignored; listeners get the item and read its IsOn.
        /// </summary>
        protected void OnItemValueChanged(bool isOn)
        {
            OnValueChanged.Invoke(this);
        }

        public class DropdownItemEvent : UnityEvent<UIDropdownItem>
        {
        }
    }
}
