/*
 * Builds, once, a culling mask with bits 9 through 31 set, so a camera using it renders only those
 * layers.
 */
using UnityEngine;

namespace PeldaRia.AR
{
	public static class ARCamera
	{
		private static readonly int cullingMask;
		
		public static int CullingMask => cullingMask;
		
		static ARCamera()
		{
			cullingMask = 0;
			for (int i = 9; i < 32; i++)
			{
				cullingMask += (1 << i);
			}
		}
	}
}
