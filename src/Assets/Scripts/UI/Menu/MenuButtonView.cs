/*
 * A menu item made of a large round white button with an icon, plus a caption beneath it, laid out
 * in a fixed 90 by 145 box. Clicks are forwarded to ButtonClickAction, which the owner sets after
 * creation.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Menu
{
	public class MenuButtonView : UIView
	{
		private const int LabelOffset = 15;

		private UILabel Label;

		public Action ButtonClickAction { get; set; }

		public UIButton Button { get; private set; }

		public float LabelWidthOffset;

		protected override void Initialize()
		{
			base.Initialize();

			Button = ButtonFactory.CreateWhite(transform, null, null, ButtonSize.Large, ButtonStyle.Round);
			// The lambda reads ButtonClickAction at click time, so the action can be assigned or
			// replaced after Initialize; a null action does nothing.
			Button.OnClick.AddListener(() =>
			{
				ButtonClickAction?.Invoke();
			});

			Label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
			Label.name = "Label";
			Label.Color = Colors.LightGray;
			Label.Alignment = TextAnchor.UpperCenter;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			Size = new Vector2(90, 145);

			Button.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, 0, 0, 0);

			Button.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

			// The caption is widened by LabelWidthOffset and shifted left by half of it to stay
			// centred under the button, and placed 15 below the button. With an offset of 10 it
			// gains 10 in width and moves 5 to the left.
			Label.Width = Button.Width + LabelWidthOffset;
			Label.Height = Height - Button.Height - MenuButtonView.LabelOffset;
			var labelPos = Label.Position;
			labelPos.y = Button.Position.y + Button.Height + MenuButtonView.LabelOffset;
			labelPos.x = Button.Position.x - LabelWidthOffset / 2.0f;
			Label.Position = labelPos;
		}

		public void SetButtonIcon(Sprite icon)
		{
			Button.Image.Color = Colors.Black;
			Button.Icon = icon;
			// The icon is shown at half its native size.
			Button.Image.Size = Button.Image.NativeSize / 2;
		}

		public void SetButtonLabel(string label)
		{
			Label.Text = label;
		}

		public void SetOverflowUpToTheSize(float maxSizeMultiplier = 1.25f)
		{
			// The caption may overflow on one line only if its trimmed width is below the
			// multiplier times the button width. Wider captions keep their current wrap mode.
			if (this.Label.GetTrimmedSize().x < maxSizeMultiplier * Button.Width)
			{
				Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
			}
		}
	}
}
