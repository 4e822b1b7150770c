/*
 * Gives the standard rider pin fixed sizes: a 30x35 pin, a 16x19 icon and a 2 unit icon inset.
 */
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
	public class RiderPinView : RiderPinViewBase
	{
		private const int width = 30;
		private const int height = 35;
		private const int iconWidth = 16;
		private const int iconHeight = 19;
		private const int iconInset = 2;

		protected override Vector2 GetSize()
		{
			return new Vector2(width, height);
		}

		protected override Vector2 GetIconSize()
		{
			return new Vector2(iconWidth, iconHeight);
		}

		protected override int GetIconInset()
		{
			return iconInset;
		}
	}
}
