/*
 * Picks a render resolution for a quality level and gives a rough pixel fill-rate score from the
 * GPU shader level, CPU core count and graphics memory.
 */
using System;
using Sydenor.Backend.Device;
using PeldaRia;
using UnityEngine;
using Caliburn.Micro;

namespace Sydenor.Backend.Graphics
{
	public static class GraphicsQuality
	{
		public const int NoChangeLevel = -1;
		public const int LowLevel = 0;
		public const int NormalLevel = 1;
		public const int HighLevel = 2;

		static readonly int MaxScreenWidth = Screen.currentResolution.width;
		static readonly int MaxScreenHeight = Screen.currentResolution.height;

		static int[] screenWidths = new int[] { 1024, 1440, 1920 };

		/// <summary>
		/// level indexes screenWidths, so any value outside 0..2, including NoChangeLevel, throws
		/// IndexOutOfRangeException. On a 2560x1440 display, level 1 gives 1440 by
		/// round(1440/1.778) = 810. On a 1600x900 display, level 2 is wider than the screen, so the
		/// result is 1600x900.
		/// </summary>
		public static Vector2Int GetScreenResolution(int level)
		{
			int width = screenWidths[level];
			if (MaxScreenWidth == 0 || MaxScreenHeight == 0)
				return new Vector2Int(width, width * 3 / 4);

			if (width > MaxScreenWidth)
				return new Vector2Int(MaxScreenWidth, MaxScreenHeight);

			float ratio = (float)MaxScreenWidth / MaxScreenHeight;
			int height = Mathf.RoundToInt((float)width / ratio);
			return new Vector2Int(width, height);
		}

		/// <summary>
		/// Example: shader level 45 with 8 cores and 2048 MB gives 3000 * 3 * 2 = 18000. Memory
		/// between 129 and 511 MB leaves the value unchanged.
		/// </summary>
		public static int GetEstimatedPixelFillrate()
		{
			int level = SystemInfo.graphicsShaderLevel;
			int memSize = SystemInfo.graphicsMemorySize;
			int cores = SystemInfo.processorCount;
			int fillrate = 0;

			if (level < 10) {
				fillrate = 1000;
			} else if (level < 20) {
				fillrate = 1300;
			} else if (level < 30) {
				fillrate = 2000;
			} else {
				fillrate = 3000;
			}

			if (cores >= 6) {
				fillrate *= 3;
			} else if (cores >= 3) {
				fillrate *= 2;
			}

			// Memory size also plays part of calculation
			if (memSize >= 512) {
				fillrate *= 2;
			} else if (memSize <= 128) {
				fillrate /= 2;
			}

			return fillrate;
		}
	}
}
