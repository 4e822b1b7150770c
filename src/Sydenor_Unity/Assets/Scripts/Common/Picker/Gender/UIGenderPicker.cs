/*
 * Gender picker on UIPicker: the main Item shows the current choice, and Set adds one palette item
 * per GenderViewData, each reporting clicks to ItemSelected.
 */
namespace Sydenor.UI.Common.Picker.Gender {
	public class UIGenderPicker : UIPicker<GenderViewData> {
		private UIGenderPickerItem item;

		public override UIPickerItem<GenderViewData> Item {
			get {
				if(this.item == null) {
					this.item = Create<UIGenderPickerItem>(transform);
				}

				return this.item;
			}
		}

		public override void Set(GenderViewData currentSelectedItem, params GenderViewData[] allItems) {
			base.Set(currentSelectedItem, allItems);

			this.SetItem(currentSelectedItem);

			foreach(GenderViewData g in allItems) {
				UIGenderPickerItem item = Create<UIGenderPickerItem>(paletteGrid.transform);
				item.SetItem(g);
				item.ItemClickedAction = this.ItemSelected;
			}
		}

		public override void SetItem(GenderViewData genderData) {
			this.Item.SetItem(genderData);
		}

		protected override int GetSelectedItemIndex() {
			for(int i = 0; i < ItemCount; i++) {
				// Matches by Gender alone, so a different GenderViewData instance with the same
				// gender still selects that item; with no match the index falls back to 0.
				if((this.GetPickerItem(i) as UIGenderPickerItem).Data.Gender == (this.Item as UIGenderPickerItem).Data.Gender) {
					return i;
				}
			}

			return default(int);
		}
	}
}
