/*
 * Draws a round bordered icon: the view's own background shows as the border, and a smaller child
 * image view sits centered inside it. SetSizes shrinks the child by twice the border width. Each
 * layout pass rounds both views into circles and, one frame later, sizes the sprite to half its
 * native size.
 */
using System.Collections;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common
{
	public class UIDropdownIconView : UIView
	{
		private UIImageView icon;

		public Color BorderColor
		{
			get => BackgroundColor;
			set => BackgroundColor = value;
		}

		public Sprite IconSprite
		{
			get => icon.Sprite;
			set
			{
				icon.Sprite = value;
				NeedsLayoutChildren = true;
			}
		}

		public Color IconColor
		{
			get => icon.Image.Color;
			set => icon.Image.Color = value;
		}

		protected override void Initialize()
		{
			base.Initialize();

			BorderColor = Colors.White;

			icon = Create<UIImageView>(transform);
			icon.BackgroundColor = Colors.Black;

			IconColor = Colors.Blue;

			// The default diameter of 50 with a border of 3 gives a 44 by 44 icon.
			SetSizes(50, 3);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			SetCornerRadius(Width / 2f);
			icon.SetCornerRadius(icon.Width / 2f);

			icon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
			
			StartCoroutine(LayoutInCoroutine());
		}

		private IEnumerator LayoutInCoroutine()
		{
			// Yields one frame, so the image is sized and placed after the current layout pass.
			yield return null;
			icon.Image.Size = icon.Image.NativeSize / 2;
			icon.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
		}

		public void SetSizes(float diameter, float borderWidth)
		{
			Size = new Vector2(diameter, diameter);
			icon.Size = new Vector2(diameter - 2 * borderWidth, diameter - 2 * borderWidth);
			NeedsLayoutChildren = true;
		}
	}
}
