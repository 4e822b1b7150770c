/*
 * Fills a one-pixel-high texture with a dashed horizontal line for the chart grid and shows it.
 * Only the dashed style is handled; any other style throws NotImplementedException.
 */
using System;
using UnityEngine;
using PeldaRia.UI;


namespace Sydenor.UI.Workout.Chart.Grids
{

	public class GridY : UIRawImage
	{
		private const int Thickness = 1;

		private const int DashLenght = 3;
		private const int DashSpace = 5;


		private static Color GridColor
		{
			get { return Colors.Workouts.White40; }
		}


		public void Generate(GridYStyle style, int width)
		{
			var texture = CreateTexture(width, 1, true);

			switch(style)
			{
			case GridYStyle.Dashed:
				GenerateDashedGridTexture(texture, GridColor);
				break;

			default:
				throw new NotImplementedException();
			}

			Texture = texture;
		}


		private static Texture2D CreateTexture(int width, int height, bool transparent)
		{
			var result = new Texture2D(width, height, TextureFormat.RGBA32, false);
			result.filterMode = FilterMode.Point;
			result.wrapMode = TextureWrapMode.Clamp;

			// Rows start transparent because a zeroed Color32 array is written over each of them.
			if (transparent)
			{
				var pixels = new Color32[width];
				for (int r = 0; r < height; ++r)
				{
					result.SetPixels32(0, r, width, 1, pixels);
				}
			}

			result.Apply();

			return result;
		}

		private static void GenerateDashedGridTexture(Texture2D texture, Color color)
		{
			var width = texture.width;
			var height = texture.height;
			
			int pos = 0;
			for (int x = 0; x < width; ++x)
			{
				++pos;
				for (int y = 0; y < height; ++y)
				{
					texture.SetPixel(x, y, color);
				}
				// After 3 painted columns x jumps by 5 and the loop's ++x adds one more, so
				// columns 3 to 7 stay blank and the pattern repeats every 8 pixels.
				if (pos == DashLenght)
				{
					pos = 0;
					x += DashSpace;
				}
			}

			texture.Apply();
		}
	}

}
