/*
 * Builds gradient textures and color arrays. Both texture builders compute one strip of colors
 * with CreateLinearGradientPixels, which samples GetLinearGradientColor at evenly spaced
 * parameters. They then copy that strip across the other axis and call Apply.
 * GetEasedLinearGradient is a separate two-color variant that shapes the blend with an easing
 * function.
 */
using System;
using UnityEngine;

namespace PeldaRia.Utils.Drawing
{
	public static class Graphics2DUtils
	{
		public static Texture2D CreateHorizontalLinearGradientTexture(int width, int height, Color[] colors,
			float[] locations = null, float start = 0f, float end = 1f)
		{
			var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			// Clamp stops the edge colors from wrapping around when the texture is sampled past
			// its edges.
			texture.wrapMode = TextureWrapMode.Clamp;

			Color[] pixels = CreateLinearGradientPixels(width, colors, locations, start, end);

			for (var y = 0; y < height; y++)
			{
				texture.SetPixels(0, y, width, 1, pixels);
			}

			texture.Apply();

			return texture;
		}

		public static Texture2D CreateVerticalLinearGradientTexture(int width, int height, Color[] colors,
			float[] locations = null, float start = 0f, float end = 1f)
		{
			var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			texture.wrapMode = TextureWrapMode.Clamp;

			Color[] pixels = CreateLinearGradientPixels(height, colors, locations, start, end);
			// Unity texture rows start at the bottom, so the strip is reversed to put the first
			// color at the top.
			Array.Reverse(pixels);

			for (var x = 0; x < width; x++)
			{
				texture.SetPixels(x, 0, 1, height, pixels);
			}

			texture.Apply();

			return texture;
		}

		public static Color[] CreateLinearGradientPixels(int size, Color[] colors, float[] locations = null,
			float start = 0f, float end = 1f)
		{
			int count = colors.Length;

			if (locations == null)
			{
				// Without locations, the stops are spread evenly: three colors get 0, 0.5 and 1.
				locations = new float[count];
				locations[0] = 0f;
				for (var i = 1; i < count - 1; i++)
				{
					locations[i] = i / (float)(count - 1);
				}
				locations[count - 1] = 1f;
			}

			var pixels = new Color[size];
			// Samples run from start to end inclusive: size 5 with start 0 and end 1 gives 0,
			// 0.25, 0.5, 0.75 and 1, while size 1 samples only start.
			float range = size > 1 ? (end - start) / (size - 1) : 0f;

			for (var i = 0; i < size; i++)
			{
				float param = start + i * range;
				pixels[i] = GetLinearGradientColor(colors, locations, param);
			}

			return pixels;
		}

		public static Color[] GetEasedLinearGradient(int size, Color colorFrom, Color colorTo, EasingFunction.Ease ease)
		{
			var colors = new Color[size];
			EasingFunction.Function easingFunction = EasingFunction.GetEasingFunction(ease);
			float range = size > 1 ? 1f / (size - 1) : 0f;

			for (var i = 0; i < size; i++)
			{
				colors[i] = Color.Lerp(colorFrom, colorTo, easingFunction(0f, 1f, i * range));
			}

			return colors;
		}

		public static Color GetLinearGradientColor(Color[] colors, float[] locations, float t)
		{
			int count = colors.Length;

			int i;
			// Finds the first stop at or beyond t. locations must be ascending and at least as
			// long as colors.
			for (i = 0; i < count && t > locations[i]; i++)
			{
			}

			// A t at or before the first stop gives the first color, and a t past the last stop
			// gives the last color.
			if (i == 0)
			{
				return colors[0];
			}

			if (i < count)
			{
				// Example: with stops 0, 0.5 and 1, a t of 0.75 ends the search at i = 2 and
				// blends halfway between colors 1 and 2.
				float param = Mathf.InverseLerp(locations[i - 1], locations[i], t);
				return Color.Lerp(colors[i - 1], colors[i], param);
			}

			return colors[count - 1];
		}
	} // class Graphics2DUtils
} // namespace PeldaRia.Utils.Drawing
