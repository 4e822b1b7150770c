/*
 * Unity button view with an optional icon image and a text label, laid out side by side and
 * centered in the button. Initialize adds a Button component and sets the default size, spacing
 * and insets. The image and label children are created lazily, the first time their properties are
 * used. LayoutChildren places whichever children are visible and non-empty, in the order set by
 * IconPosition, and SetPreferredWidth resizes the button around that content. The pointer and
 * selection handlers are empty virtual hooks that the event system calls, for subclasses to
 * override.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIButton : UIView,
                            IPointerEnterHandler, IPointerExitHandler,
                            ISelectHandler, IDeselectHandler,
                            IPointerClickHandler
    {
        /// <summary>
        /// Default button width.
        /// </summary>
        public const float DefaultWidth = 200;

        /// <summary>
        /// Default button height.
        /// </summary>
        public const float DefaultHeight = 50;

        /// <summary>
        /// Default button min width.
        /// </summary>
        public const float DefaultMinWidth = 140;

        /// <summary>
        /// Default button max width.
        /// </summary>
        public const float DefaultMaxWidth = 0;

        /// <summary>
        /// Default button space.
        /// </summary>
        public const float DefaultSpace = 10;

        /// <summary>
        /// Default button left inset.
        /// </summary>
        public const float DefaultLeftInset = 10;

        /// <summary>
        /// Default button right inset.
        /// </summary>
        public const float DefaultRightInset = 10;

        /// <summary>
        /// Creates the child on first access. Code that only needs to know whether an image exists
        /// reads the image field instead, as HasImage does, so that no child gets created.
        /// </summary>
        public UIImage Image
        {
            get
            {
                if (image == null)
                {
                    image = Create<UIImage>(transform);
                    image.PreserveAspect = true;
                }
                return image;
            }
        }

		/// <summary>
		/// Creates the label on first access with both overflow modes set to Overflow, so text is
		/// not wrapped or cut to the label's size.
		/// </summary>
		public UILabel Label
		{
			get
			{
				if (label == null)
				{
					label = Create<UILabel>(transform);
                    label.HorizontalOverflow = HorizontalWrapMode.Overflow;
                    label.VerticalOverflow = VerticalWrapMode.Overflow;
                }
				return label;
			}
		}

        public Button ButtonComponent { get; private set; }

        public Sprite Icon
        {
            get
            {
                // Checks the field first, so reading Icon on a button without an image returns
                // null instead of creating an empty image child.
                if (image == null)
                {
                    return null;
                }
                return Image.Sprite;
            }
            set
            {
                Image.Sprite = value;
            }
        }

		public string Text
		{
			get
			{
				// As with Icon, reading Text never creates a label.
				if (label == null)
				{
					return null;
				}
				return Label.Text;
			}
			set
			{
				Label.Text = value;
			}
		}

        public float Space { get; set; }

        public float LeftInset { get; set; }

        public float RightInset { get; set; }

        public float MinWidth { get; set; }

        public float MaxWidth { get; set; }

        public IconPosition IconPosition { get; set; }

        /// <summary>
        /// ButtonComponent is assigned only in Initialize, so this property and OnClick need
        /// Initialize to have run.
        /// </summary>
        public bool Interactable
        {
            get
            {
                return ButtonComponent.interactable;
            }
            set
            {
                ButtonComponent.interactable = value;
            }
        }

        public Button.ButtonClickedEvent OnClick
        {
            get
			{
				return ButtonComponent.onClick;
			}
			set
			{
				ButtonComponent.onClick = value;
			}
		}

        protected UIImage image;
        protected UILabel label;

		protected override void Initialize()
		{
			base.Initialize();

            BackgroundColor = Color.white;

            // This Button component backs both Interactable and OnClick.
            ButtonComponent = AddComponent<Button>();

            Space = DefaultSpace;
            LeftInset = DefaultLeftInset;
            RightInset = DefaultRightInset;
            MinWidth = DefaultMinWidth;
            MaxWidth = DefaultMaxWidth;
            IconPosition = IconPosition.Left;

            Size = new Vector2(DefaultWidth, DefaultHeight);
        }

        protected override void LayoutChildren()
		{
			base.LayoutChildren();

            // Example: Width 200, an image 20 wide, a label 100 wide, Space 10 and insets of 10
            // each give contentWidth 150 and left 35, so the image spans 35 to 55 and the label
            // starts at 65.
            float contentWidth = GetContentWidth() + LeftInset + RightInset;

            float left = (0.5f * (Width - contentWidth)) + LeftInset;

            if (IconPosition == IconPosition.Left)
            {
                if (HasImage)
                {
                    Image.Layout(0f, 0.5f, 0f, 0.5f, left);
                    // Image.Right is read after Layout, so the next child starts at the image's
                    // resulting right edge.
                    left = Image.Right;
                }

                if (HasImage && HasLabel)
                {
                    left += Space;
                }

                if (HasLabel)
                {
                    Label.Layout(0f, 0.5f, 0f, 0.5f, left);
                }
            }
            else if (IconPosition == IconPosition.Right)
            {
                if (HasLabel)
                {
                    Label.Layout(0f, 0.5f, 0f, 0.5f, left);
                    left = Label.Right;
                }

                if (HasImage && HasLabel)
                {
                    left += Space;
                }

                if (HasImage)
                {
                    Image.Layout(0f, 0.5f, 0f, 0.5f, left);
                }
            }
        }

		/// <summary>
		/// An image counts only if it exists, is not hidden and has a sprite; a child that does not
		/// count takes no width and gets no spacing.
		/// </summary>
		protected bool HasImage
        {
            get { return image != null && !image.Hidden && image.Sprite != null; }
        }

        /// <summary>
        /// A label counts only if it exists, is not hidden and its text has at least one
        /// non-whitespace character.
        /// </summary>
        protected bool HasLabel
        {
            get { return label != null && !label.Hidden && !string.IsNullOrWhiteSpace(label.Text); }
        }

		/// <summary>
		/// Space is added only when both children count, so a button with just an icon or just text
		/// has no gap. The method is virtual so that subclasses with other content can report their
		/// own width.
		/// </summary>
		protected virtual float GetContentWidth()
        {
            float width = 0f;

            if (HasImage)
            {
                width += Image.Width;
            }

			if (HasLabel)
            {
                width += Label.Width;
            }

            if (HasImage && HasLabel)
            {
                width += Space;
            }

			return width;
        }

        /// <summary>
        /// Call this after changing Text or Icon. It trims both children to their content, sizes
        /// the button to the content plus insets within MinWidth and MaxWidth, and flags the
        /// children for layout.
        /// </summary>
        public virtual void SetPreferredWidth()
        {
            if (label != null)
            {
                label.TrimSize();
            }

            if (image != null)
            {
                image.TrimSize();
            }

            // A MaxWidth of 0 means no upper bound. Example: content 100 plus insets 20 makes 120,
            // which is raised to MinWidth 140; content 300 with MaxWidth 250 gives 250.
            float maxWidth = MaxWidth != 0 ? MaxWidth : float.MaxValue;

            Width = Mathf.Clamp(GetContentWidth() + LeftInset + RightInset, MinWidth, maxWidth);
            // The new width shifts the centered content, so the children have to be laid out
            // again.
            NeedsLayoutChildren = true;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }
    }
}
