/*
 * Immutable pairing of a gender with its icon sprite, built only through GetGenderViewData, which
 * loads the sprite from Resources on every call.
 */
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.UI.Common.Picker.Gender {
	public class GenderViewData {
		public UserGender Gender { get; private set; }
		public Sprite Icon { get; private set; }

		private GenderViewData(UserGender gender, Sprite icon) {
			Gender = gender;
			Icon = icon;
		}

		public static GenderViewData GetGenderViewData(UserGender gender) {
			switch(gender) {

				case UserGender.Male:
					return new GenderViewData(gender, Resources.Load<Sprite>("Images/Icons/gender-male"));

				case UserGender.Female:
					return new GenderViewData(gender, Resources.Load<Sprite>("Images/Icons/gender-female"));

				// Any other gender value falls back to the male icon.
				default:
					return new GenderViewData(gender, Resources.Load<Sprite>("Images/Icons/gender-male"));

			}
		}
	}
}
