/*
 * Title bar holding a centred image-label title, a close button that invokes CloseButtonAction,
 * and a left-hand horizontal layout for extra content. Its height is 75 on desktop and 100
 * elsewhere. On layout it stretches to the width of the enclosing UIScreen and caps the label
 * width so that 230 units stay free.
 */
using PeldaRia.UI;
using PeldaRia.UI.Util;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Title {

	public class TitleViewBase : UIRect {

		private UIImageLabel titleLabel;
		private UIRect leftSideContent;
	
		public UIButton CloseButton { get; private set; }

		public System.Action CloseButtonAction { get; set; }

		public HorizontalLayoutGroup LeftSideLayout { get; private set; }

		public int GetHeight() { return UIScreenUtil.Platform() == PlatformType.Desktop ? 75 : 100; }

		protected override void Initialize() {
			base.Initialize();

			titleLabel = ImageLabelFactory.Create(transform, 36);
			titleLabel.name = "titleLabel";
			titleLabel.Label.Color = Colors.White;
			titleLabel.RaycastTarget = false;

			CloseButton = ButtonFactory.Create(transform, size: ButtonSize.Plain, style: ButtonStyle.Round);
			CloseButton.name = "CloseButton";
			CloseButton.Size = new Vector2(48, 48);
			CloseButton.Image.Size = new Vector2(25f, 25f);
			CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
			// Does nothing when CloseButtonAction is unset.
			CloseButton.OnClick.AddListener(() => CloseButtonAction?.Invoke());

			leftSideContent = Create<UIRect>(transform, "leftSideContent");
			LeftSideLayout = leftSideContent.AddComponent<HorizontalLayoutGroup>();
			// The layout group neither resizes nor stretches its children, so added content keeps
			// its own size and is spaced 10 apart.
			LeftSideLayout.childControlHeight = false;
			LeftSideLayout.childControlWidth = false;
			LeftSideLayout.childForceExpandHeight = false;
			LeftSideLayout.childForceExpandWidth = false;
			LeftSideLayout.spacing = 10;

			Height = GetHeight();
		}

		protected override void LayoutChildren() {
			base.LayoutChildren();

			UIScreen screen = GetComponentInParent<UIScreen>();
			// Without an enclosing UIScreen the current width is kept.
			if(screen) {
				Width = screen.Width;
			}

			titleLabel.Width = Width;
			titleLabel.Height = GetHeight();

			// For example, at width 1000 a wider label is clamped to 770 and switched to best-fit
			// text sizing so the text shrinks to fit.
			if(titleLabel.Label.Width > (Width - 230)) {
				titleLabel.Label.Width = Width - 230;
				titleLabel.Label.ResizeTextForBestFit = true;
			}

			titleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);
			CloseButton.Layout(1, 0, 1, 0, 0, 24, 30, 0);
			leftSideContent.Layout(0, 0, 0, 0, 30, 24, 0, 0);
		}

		public void SetTitle(string title) {
			titleLabel.Text = title;
			// The container is reset to the full bar size before the label is trimmed to its text.
			titleLabel.Size = new Vector2(Width, GetHeight());
			titleLabel.Label.TrimSize();
			Vector2 labelContainerSize = titleLabel.Label.Size;
			// Because of the glyphs "padding" around the text 
			labelContainerSize.x += 10f;
			labelContainerSize.y += 3f;
			titleLabel.Label.Size = labelContainerSize;
		}

		public void SetTitleIcon(Sprite icon, Vector2 iconSize) {
			titleLabel.Image.Sprite = icon;
			titleLabel.Image.Size = iconSize;
		}

		public void AddLeftSideContent(UIRect content) {
			// Reparenting hands the content to LeftSideLayout for placement.
			content.Parent = leftSideContent.transform;
		}
	}
}
