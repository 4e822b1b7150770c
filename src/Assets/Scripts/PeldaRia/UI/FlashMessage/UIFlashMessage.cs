/*
 * Builds a dismissible message bar with its own Canvas and GraphicRaycaster, a grey background, a
 * wrapping left-aligned label and a Hide button on the right. Showing and hiding go through a
 * FlashMessagesController found in the scene during Awake. If there is none, Show, Hide and
 * HideAfter have no effect. Layout gives the label whatever width the button and both sets of
 * insets leave. SetPrefferedHeight then sizes the bar to that label's text, kept between MinHeight
 * and MaxHeight.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeldaRia.UI.Controller;

namespace PeldaRia.UI.FlashMessage
{
	public class UIFlashMessage : UIView
	{
		public const float DefaultTimeout = 5;
		public const FlashMessageType DefaultType = FlashMessageType.Info;
		public const FlashMessageLocation DefaultLocation = FlashMessageLocation.Bottom;

		public Canvas CanvasComponent { get; private set; }
		public GraphicRaycaster GraphicRaycasterComponent { get; private set; }

		public UILabel MessageLabel { get; private set; }
		public UIButton HideButton { get; private set; }

		public float MinHeight { get; set; }
		public float MaxHeight { get; set; }

		public string Text { get { return MessageLabel.Text; } set { MessageLabel.Text = value; } }

		public FlashMessageType Type { get; set; }
		public FlashMessageLocation Location { get; set; }
		public float Timeout { get; set; }

		public Insets MessageLabelInsets { get; set; }
		public Insets HideButtonInsets { get; set; }

		private FlashMessagesController controller;

		protected override void Awake ()
		{
			base.Awake ();
			controller = FindObjectOfType<FlashMessagesController>();
		}

		protected override void Initialize ()
		{
			base.Initialize ();
			CanvasComponent = AddComponent<Canvas>();
			GraphicRaycasterComponent = AddComponent<GraphicRaycaster>();
			BackgroundColor = new Color(0.46f, 0.46f, 0.46f);

			MessageLabel = Create<UILabel>(transform, "MessageLabel");
			MessageLabel.Alignment = TextAnchor.MiddleLeft;
			MessageLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

			HideButton = Create<UIButton>(transform, "HideButton");
			HideButton.Label.Text = "Hide";
			HideButton.SetPreferredWidth();
			HideButton.Height = 44;
			HideButton.OnClick.AddListener(Hide);

			MinHeight = 60;
			MaxHeight = 300;
			Type = DefaultType;
			Location = DefaultLocation;
			Timeout = DefaultTimeout;

			MessageLabelInsets = new Insets(10, 10, 5, 10);
			HideButtonInsets = new Insets(5, 0, 10, 0);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
            
			HideButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, HideButtonInsets.right, 0);

			MessageLabel.Width = GetMessageLabelPrefferedWidth();
			MessageLabel.Height = Height - MessageLabelInsets.topBottom;
			MessageLabel.Layout(0, 0.5f, 0, 0.5f, MessageLabelInsets.left, 0, 0, 0);
		}

		public override void LayoutChildrenIfNeeded()
		{
			// The flag is read before the base call. This means the button is relaid out only when
			// this view itself needed layout.
			bool layout = NeedsLayoutChildren;
			base.LayoutChildrenIfNeeded();
			if (layout) {
				HideButton.NeedsLayoutChildren = true;
				HideButton.LayoutChildrenIfNeeded();	
			}
		}

		public virtual void SetPrefferedHeight()
		{
			// For example, if the label needs 30 and the vertical insets total 15, then 45 is
			// raised to MinHeight 60. Text needing 400 is capped at MaxHeight 300, and the label
			// is then clipped by its own height.
			Height = Mathf.Clamp(GetMessageLabelPrefferedHeight() + MessageLabelInsets.topBottom, MinHeight, MaxHeight);
		}

		private float GetMessageLabelPrefferedWidth()
		{
			return Width - HideButton.Width - MessageLabelInsets.leftRight - HideButtonInsets.leftRight;
		}

		private float GetMessageLabelPrefferedHeight()
		{
			return MessageLabel.GetTrimmedSize(GetMessageLabelPrefferedWidth()).y;
		}

		public void Show()
		{
			if (controller != null) {
				controller.ShowFlashMessage(this);
			}
		}

		public void Hide()
		{
			if (controller != null) {
				controller.HideFlashMessage(this);
			}
		}

		public virtual void HideAfter(float delay)
		{
			// Invoke finds the method by name, so Hide must keep that name for the delayed call to
			// work.
			Invoke("Hide", delay);
		}
	}
}
