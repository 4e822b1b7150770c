/*
 * Plain-styled screen that adds an Image tinted Colors.Black90 to its own object during
 * Initialize.
 */
using Caliburn.Micro;
using PeldaRia;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Screens {

	public class OverlayScreen : BaseScreen {

		protected override void Initialize() {
			base.Initialize();

			Style = ScreenStyle.Plain;

			this.AddComponent<Image>().color = Colors.Black90;
		}
	}
}
