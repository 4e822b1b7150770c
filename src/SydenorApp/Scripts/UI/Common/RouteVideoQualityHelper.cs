/*
 * Picks an HD, 2K or 4K badge for a video quality value, shows it on a UIImage at half its native
 * size, and hides the image when no badge applies.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common
{
	public static class RouteVideoQualityHelper
	{
		const string IconHD = "Images/Icons/icon-hd";
		const string Icon2k = "Images/Icons/icon-2k";
		const string Icon4k = "Images/Icons/icon-4k";

		public static void SetVideoQualityIcon(int videoQuality, UIImage videoQualityIcon)
		{
			string iconResourceName = GetVideoQualityIcon(videoQuality);
			if (iconResourceName == null)
			{
				videoQualityIcon.Hidden = true;
				return;
			}

			videoQualityIcon.Hidden = false;
			videoQualityIcon.Sprite = Resources.Load<Sprite>(iconResourceName);
			videoQualityIcon.Size = videoQualityIcon.NativeSize / 2;
		}

		/// <summary>
		/// Values below 1080 give no icon and exactly 1080 gives HD. Values from 1081 to 1440 give
		/// 2K and values above 1440 give 4K. For example, 1440 yields 2K and 2160 yields 4K.
		/// </summary>
		private static string GetVideoQualityIcon(int quality)
		{
			if (quality < 1080)
				return null;
			if (quality > 1440)
				return Icon4k;
			if (quality > 1080)
				return Icon2k;
			return IconHD;
		}
	}
}
