/*
 * Colour picker in which the main Item shows the current colour. Set fills the palette with one
 * clickable swatch per colour, and each swatch reports back through ItemSelected. Matching the
 * current colour to a swatch compares both colours after a hex round trip.
 */
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Colour {
	public class UIColorPicker : UIPicker<Color> {

		private UIColorPickerItem item;

		/// <summary>
		/// Built on first access under the picker's own transform.
		/// </summary>
		public override UIPickerItem<Color> Item {
			get {
				if(this.item == null) {
					this.item = Create<UIColorPickerItem>(transform);
				}

				return this.item;
			}
		}

		protected override int GetSelectedItemIndex() {
			for(int i = 0; i < ItemCount; i++) {
				UIPickerItem<Color> item = this.GetPickerItem(i);
				// Both sides pass through ColorUtils hex RGB and back, so colours with the same
				// hex string count as equal; with no match the index falls back to 0.
				if(GetHtmlConvertedColor(item.Foreground.BackgroundColor) == GetHtmlConvertedColor(this.Item.Foreground.BackgroundColor)) {
					return i;
				}
			}

			return default(int);
		}

		private Color GetHtmlConvertedColor(Color color) {
			color = ColorUtils.FromHex(ColorUtils.ToHexRGB(color));
			return color;
		}

		public override void Set(Color currentSelectedColor, params Color[] allColors) {
			base.Set(currentSelectedColor, allColors);

			this.SetItem(currentSelectedColor);

			foreach(Color color in allColors) {
				UIColorPickerItem item = Create<UIColorPickerItem>(paletteGrid.transform);
				item.SetItem(color);
				item.ItemClickedAction = this.ItemSelected;
			}
		}

		public override void SetItem(Color color) {
			this.Item.Foreground.BackgroundColor = color;
		}
	}
}
