/*
 * Round swatch whose Foreground fill is its colour; a click passes that fill colour to
 * ItemClickedAction if one is set.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Colour {
	public class UIColorPickerItem : UIPickerItem<Color> {

		private const int defaultSize = 50;
		private const int defaultBorderWidth = 3;

		protected override void Initialize() {
			base.Initialize();
			this.OnClick.AddListener(() => this.ItemClickedAction?.Invoke(this.Foreground.BackgroundColor));
		}

		public override void SetItem(Color color) {
			this.Foreground.BackgroundColor = color;
		}
	}
}
