/*
 * Lays a dark translucent overlay over a target element, with a spinning sandglass, an optional
 * message and an optional cancel button. SetTarget parents the overlay next to a button target or
 * inside any other target, and hides it. Show makes it visible and wires the cancel action.
 * LayoutChildren copies the target's size and picks an icon. A target must be set before layout
 * runs, because LayoutChildren reads it.
 */
using System;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
    public class UIWaitingIndicatorView : UIView
	{
		private const string WaitingIconSmallPath = "Images/Icons/sandglass-small";
		private const string WaitingIconMediumPath = "Images/Icons/sandglass-medium";
		private const string WaitingIconLargePath = "Images/Icons/sandglass-large";

        private const float RotationSpeed = 5;

		private UIImage icon;
		/// <summary>
		/// Set in Start. Before that, Show does not move the overlay to the front.
		/// </summary>
		private bool isStarted;
		private float rotationPhase;
		private Sprite iconSmall;
		private Sprite iconMedium;
		private Sprite iconLarge;

		private UIRect target;
		private UILabel label;
		public UIButton cancelButton;
		private UnityEngine.Events.UnityAction cancelAction;
		private MouseOverPointer pointerComponent;

		protected override void Initialize()
		{
			base.Initialize();
			
			iconSmall = Resources.Load<Sprite>(WaitingIconSmallPath);
			iconMedium = Resources.Load<Sprite>(WaitingIconMediumPath);
			iconLarge = Resources.Load<Sprite>(WaitingIconLargePath);

			icon = Create<UIImage>(transform, nameof(icon));
			icon.RectTransform.pivot = new Vector2(.5f, .5f);

			Hidden = true;
			BackgroundColor = new Color(0.15f, 0.15f, 0.15f, 0.8f);

			label = LabelFactory.Create(transform, 16);
			label.Font = Fonts.WorkSansBold;
			label.Color = Colors.Yellow;

			cancelButton = ButtonFactory.CreateOrange(transform, I18n.Dashboard.Get("cancelButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
			cancelButton.name = nameof(cancelButton);

			pointerComponent = AddComponent<MouseOverPointer>();
		}

		protected override void Start()
        {
	        isStarted = true;
        	
	        if (!Hidden)
	        {
		        Show(cancelAction);
	        }
        }

        /// <summary>
        /// Set in OnDestroy so that later Show and Hide calls do nothing.
        /// </summary>
        private bool destroyed;
        
        protected override void OnDestroy()
        {
	        destroyed = true;
        }

		/// <summary>
		/// Turns the icon 5 degrees per fixed step while visible. At Unity's default 0.02-second
		/// step, that is 250 degrees per second.
		/// </summary>
		protected virtual void FixedUpdate()
		{
			if (!Hidden)
			{
				rotationPhase += RotationSpeed;
				icon.RectTransform.rotation = Quaternion.Euler(0, 0, rotationPhase);
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			Size = target.Size;

			// A button target is a sibling rather than the parent, so its position must be copied.
			// A parent target already contains the overlay at position zero.
			if (target is UIButton)
            {
	            Position = target.Position;
            }
			
			if (target is UIView)
				CornerRadius = ((UIView) target).CornerRadius;
			
			// Uses the largest sandglass whose width is under half the shorter side, falling back
			// to medium and then small. For a 100 by 300 overlay, the large icon is used only if
			// it is narrower than 50.
			var min = Mathf.Min(Size.x, Size.y);
			if (min > iconLarge.rect.width * 2f)
			{
				icon.Sprite = iconLarge;
			}
			else if (min > iconMedium.rect.width * 2f)
			{
				icon.Sprite = iconMedium;
			}
			else
			{
				icon.Sprite = iconSmall;
			}
			icon.Size = icon.Sprite.rect.size;
			icon.Left = Size.x * .5f;
			icon.Top = Size.y * .5f;

			// With a message, the icon moves up by half the label height and the label sits just
			// below it.
			if (!string.IsNullOrEmpty(label.Text))
			{
				label.Width = Width;
				label.FontSize = 19;
				label.TrimSize();

				icon.Top -= label.Height * .5f;
				label.Layout(.5f, 0, .5f, 0);
				label.Top = icon.Bottom + label.Height * .5f - icon.Height * icon.RectTransform.pivot.y;
			}

			// The cancel button is placed under the icon.
			cancelButton.Layout(.5f, 0f, .5f, 0, 0, icon.Bottom);
		}

		public void SetTarget(PeldaRia.UI.UIRect target)
		{
			this.target = target;
			if (!Hidden)
				Hide();

			if (target is PeldaRia.UI.UIButton)
            {
                transform.SetParent(target.transform.parent);
            }
            else
            {
                transform.SetParent(target.transform);
            }

			// Resets the position so the overlay lines up with its new parent or sibling.
			Position = default;
		}

		public void SetLabel(string text)
		{
			text = text.Trim();
			label.Text = text;
			NeedsLayoutChildren = true;
		}

		public void Show(UnityEngine.Events.UnityAction cancelAction = null)
		{
            if(destroyed)
	            return;

            // A repeated Show with the same action while visible is ignored. A different action
            // rewires the cancel button.
            if (!Hidden && this.cancelAction == cancelAction)
				return;
			
			this.cancelAction = cancelAction;
			Hidden = false;
			NeedsLayoutChildren = true;

			if(isStarted)
				transform.SetAsLastSibling();

			// Old listeners are cleared so only the current action fires. The button is hidden
			// when there is no action.
			cancelButton.OnClick.RemoveAllListeners();
			if(cancelAction != null)
				cancelButton.OnClick.AddListener(cancelAction);
			cancelButton.Hidden = cancelAction == null;

			// Sets the cursor to the waiting type, which MouseOverPointer applies on the next
			// pointer enter.
			pointerComponent.Pointer = MouseOverPointer.Type.Sanduhr;
		}

		public void Hide()
		{
            if(destroyed)
				return;

			Hidden = true;
		}
	}
}
