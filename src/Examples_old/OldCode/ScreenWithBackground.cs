/*
 * Screen that adds an Image tinted Colors.Black90 to its own object during Initialize.
 */
using PeldaRia;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Screens
{
	public class ScreenWithBackground : BaseScreen
	{
		protected override void Initialize()
		{
			base.Initialize();

			this.AddComponent<Image>().color = Colors.Black90;
		}
	}
}
