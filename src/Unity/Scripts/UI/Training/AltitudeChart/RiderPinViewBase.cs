/*
 * A rider pin in one of two modes. In icon mode it shows a white rider icon on a pin tinted with
 * the rider's colour. In count mode it shows a cluster count on a white pin with a half-size black
 * icon. textValue tracks the mode (1 or less means icon, more means count) and forces a relayout
 * when the mode changes. Subclasses supply the sizes.
 */
using UnityEngine;

using PeldaRia.UI;

namespace Sydenor.UI.Training.AltitudeChart
{
	public abstract class RiderPinViewBase : UIImage
	{
		private const string RiderPinPath = "Images/AltitudeChart/pin-rider"; 
		private const string RiderIconPath = "Images/AltitudeChart/icon-rider"; 

		protected UIImage icon;
		protected UILabel text;
		/// <summary>
		/// Starts at 0, so the first SetIconContent call always applies the full icon state.
		/// </summary>
		private int textValue;

		public int Index { get; set; }

		protected override void Initialize()
		{
			base.Initialize();

			Sprite = Resources.Load<Sprite>(RiderPinPath);
			Size = GetSize();

			icon = UIRect.Create<UIImage>(transform);
			icon.Sprite = Resources.Load<Sprite>(RiderIconPath);
			icon.Size = GetIconSize();

			text = UIRect.Create<UILabel>(transform);
			text.Size = Size;
			text.Hidden = true;
			text.HorizontalOverflow = HorizontalWrapMode.Overflow;
			text.Color = Color.black; 
			text.Font = Fonts.WorkSansBold;
			text.transform.localScale = Vector3.one * 0.5f;
			// Shifts the count right by a quarter of the pin width: 30 gives 7.5.
			text.Position = Vector2.right * Size.x * 0.25f;
		}

		protected abstract Vector2 GetSize(); 

		protected abstract Vector2 GetIconSize();

		protected abstract int GetIconInset();

		public void SetTextContent(int ridersCount)
		{
			if (textValue != ridersCount)
			{
				// Restyles only when leaving icon mode. Example: 1 to 3 restyles, while 3 to 5
				// only changes the text.
				if (textValue <= 1)
				{
					NeedsLayoutChildren = true;
					icon.Size = GetIconSize() * 0.5f;
					icon.Color = Color.black;
					text.Hidden = false;
					SetColor(Color.white);
				}

				textValue = ridersCount;
				text.Text = textValue.ToString();
			}
		}

		public void SetIconContent(Color riderColor)
		{
			// Skips restyling when already in icon mode but still applies the colour.
			if (textValue != 1)
			{
				textValue = 1;
				icon.Color = Color.white;
				text.Hidden = true;
				icon.Size = GetIconSize();
				NeedsLayoutChildren = true;
			}
			SetColor(riderColor);
		}

		public virtual void SetColor(Color color)
		{
			Color = color;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// In count mode the icon gets a different fourth layout argument (0 instead of 0.5)
			// from the one it gets in icon mode.
			if (textValue <= 1)
			{
				icon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, GetIconInset());
			}
			else
			{
				icon.Layout(0.5f, 0.5f, 0.5f, 0, 0, 0, 0, GetIconInset());
			}
		}
	}
}
