/*
 * Passes an exit code to Unity's Application.Quit, zero by default.
 */
using UnityEngine;

namespace PeldaRia.Scripts.Utils
{
	public static class ApplicationUtils
	{
		public static void Quit(int exitCode = 0)
		{
			Application.Quit(exitCode);
		}
	}
}
