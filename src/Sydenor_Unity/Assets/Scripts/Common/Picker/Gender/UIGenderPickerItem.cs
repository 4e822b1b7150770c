/*
 * Picker item that shows a gender icon centred on a black Foreground and tinted per gender;
 * clicking it reports the item's current GenderViewData.
 */
using Sydenor.Backend.User;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Gender {
  public class UIGenderPickerItem : UIPickerItem<GenderViewData> {

		private UIImage icon;

		public GenderViewData Data { get; private set; }

		protected override void Initialize() {
			base.Initialize();

			this.icon = Create<UIImage>(this.Foreground.transform);
			this.Foreground.BackgroundColor = Colors.Black;

			// Data stays null until SetItem runs, so a click before then passes null.
			this.OnClick.AddListener(() => this.ItemClickedAction?.Invoke(this.Data));
		}

		public override void SetItem(GenderViewData item) {
			this.Data = item;
			this.icon.Sprite = item.Icon;
			// Halves the sprite's native size, so a 64x64 sprite is drawn at 32x32.
			this.icon.Size = this.icon.NativeSize / 2f;
			this.icon.Color = GetIconColor(item.Gender);
		}

		private Color GetIconColor(UserGender gender) {
			switch(gender) {

				case UserGender.Male:
					return Colors.Blue;

				case UserGender.Female:
					return Colors.Pink;

				default:
					return Colors.White;
			}
		}

		protected override void LayoutChildren() {
			base.LayoutChildren();

			this.icon.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
		}

	}
}
