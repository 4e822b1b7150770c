/*
 * Draws a pill-shaped on/off switch. A Unity Toggle holds the state, and a round handle sits at
 * the right end on a green background when on, or at the left end on orange when off. The animate
 * flag tells the toggle's change listener whether to slide or jump. The IsOn setter clears the
 * flag, SetOnAnimated sets it, and the listener resets it to true after each change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeldaRia.UI;

namespace Sydenor.UI.Common
{
	public class UISwitch : UIView
	{
		private const float DefaultWidth = 60;
        private const float DefaultHeight = 30;
        private const float HandleInset = 2;

		public UIView Handle { get; private set; }
		public Toggle ToggleComponent { get; private set; }

		public bool IsOn
		{
			get { return ToggleComponent.isOn; }
			set
			{
				// Turns animation off for the coming change event, so a value set from code places
				// the handle instantly.
				animate = false;
				ToggleComponent.isOn = value;
			}
		}

		/// <summary>
		/// When set, the left and right arrow keys switch the focused switch off and on.
		/// </summary>
		public bool ArrowControls;

		private bool animate = true;
		private float animationDuration = 0.05f;

        public void SetOnAnimated(bool on)
        {
	        animate = true;
	        ToggleComponent.isOn = on;
        }

		public Toggle.ToggleEvent OnValueChanged
		{
			get { return ToggleComponent.onValueChanged; }
			set { ToggleComponent.onValueChanged = value; }
		}

		protected override void Initialize()
		{
			base.Initialize();
			
			Handle = Create<UIView>(transform, "Handle");
			Handle.BackgroundColor = Colors.White;
			Handle.RaycastTarget = false;

			ToggleComponent = AddComponent<Toggle>();
            ToggleComponent.onValueChanged.AddListener((bool value) =>
			{
				UpdateHandle(animate);
				// Restores the default so the next user click animates.
				animate = true;
			});

            Size = new Vector2(DefaultWidth, DefaultHeight);
            // The handle is the height minus both insets: 30 - 2 * 2 = 26.
            Handle.Size = Vector2.one * (DefaultHeight - 2 * HandleInset);
            SetCornerRadius(float.MaxValue);
            Handle.SetCornerRadius(float.MaxValue);

			UpdateHandle(animated: false);
		}

		protected void UpdateHandle(bool animated)
		{
			// With the default 60 by 30 size and a 26-unit handle, on gives x = 60 - 26 - 2 = 32
			// and off gives x = 2. The y value is always 2.
			var position = new Vector2(IsOn ? Width - Handle.Width - HandleInset : HandleInset, HandleInset);
			var color = IsOn ? Colors.Green : Colors.Orange;
			if (animated)
			{
				Handle.SetPositionAnimated(position, animationDuration);
                SetBackgroundColorAnimated(color, animationDuration);
			}
			else
			{
				Handle.Position = position;
				BackgroundColor = color;
			}
		}

		protected override void Update()
		{
			base.Update();
			
			if (!ArrowControls)
				return;
			
			// Keys are only handled while this switch is the EventSystem's selected object.
			var currentFocus = EventSystem.current?.currentSelectedGameObject;
			if (currentFocus != gameObject)
				return;
				
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				SetOnAnimated(false);
			}
			else if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				SetOnAnimated(true);
			}
		}
	}
}
