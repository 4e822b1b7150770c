/*
 * Adds a sliced border image to a button. The border sprite is only built when BorderSize is
 * assigned, from the button's corner radii and that thickness. Each layout pass stretches the
 * border to the button's size.
 */
using System;
using UnityEngine;
using PeldaRia.Utils;
using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.Common
{
	public class UIButtonWithBorder : UIButton
	{
		public int BorderSize
		{
			get { return borderWidth; }
			set
			{
				borderWidth = value;
				CreateBorder();
			}
		}
		public Color BorderColor
		{
			get { return border.Color; }
			set { border.Color = value; }
		}

		private int borderWidth = 2;
		private UIImage border;

		protected override void Initialize()
		{
			base.Initialize();
			border = Create<UIImage>(transform);
			border.ImageComponent.type = UnityEngine.UI.Image.Type.Sliced;
		}

		private void CreateBorder()
		{
			// Each nonzero corner radius grows by half the border width, and zero corners stay
			// square. For example, radius 10 with BorderSize 4 becomes 12.
			var cornerOffset = new Vector4(Math.Sign(CornerRadius.x), Math.Sign(CornerRadius.y), Math.Sign(CornerRadius.z), Math.Sign(CornerRadius.w));
			var radius = CornerRadius + cornerOffset * BorderSize / 2;
			border.Sprite = UIUtils.CreateSprite(radius, BorderSize);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			border.Size = Size;
		}
	}
}
