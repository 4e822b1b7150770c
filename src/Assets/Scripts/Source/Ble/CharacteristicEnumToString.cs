/*
 * Maps sensor-location enums to localized display text. Each enum value has a fixed translation
 * key, which is looked up through I18n Settings.Get, with a literal fallback for values not
 * listed.
 */
using Sydenor.Backend.Device.Ble.HeartRate;

namespace Sydenor.Backend.Device.Ble {
	using static Sydenor.I18n;

	public static class CharacteristicEnumToString {
		/// <summary>
		/// Each SensorLocation value has its own translation key, so adding an enum member needs
		/// both a case here and a matching key.
		/// </summary>
		public static string ToString(SensorLocation type) {
			switch (type) {
				case SensorLocation.Other:
					return Settings.Get("enumSensorLocationOther");
				case SensorLocation.TopOfShoe:
					return Settings.Get("enumSensorLocationTopOfShoe");
				case SensorLocation.InShoe:
					return Settings.Get("enumSensorLocationInshoe");
				case SensorLocation.Hip:
					return Settings.Get("enumSensorLocationHip");
				case SensorLocation.FrontWheel:
					return Settings.Get("enumSensorLocationFrontWheel");
				case SensorLocation.LeftCrank:
					return Settings.Get("enumSensorLocationLeftCrank");
				case SensorLocation.RightCrank:
					return Settings.Get("enumSensorLocationRightCrank");
				case SensorLocation.LeftPedal:
					return Settings.Get("enumSensorLocationLeftPedal");
				case SensorLocation.RightPedal:
					return Settings.Get("enumSensorLocationRightPedal");
				case SensorLocation.FrontHub:
					return Settings.Get("enumSensorLocationFrontHub");
				case SensorLocation.RearDropout:
					return Settings.Get("enumSensorLocationRearDropout");
				case SensorLocation.Chainstay:
					return Settings.Get("enumSensorLocationChainstay");
				case SensorLocation.RearWheel:
					return Settings.Get("enumSensorLocationRearWheel");
				case SensorLocation.RearHub:
					return Settings.Get("enumSensorLocationRearHub");
				case SensorLocation.Chest:
					return Settings.Get("enumSensorLocationChest");
				case SensorLocation.Spider:
					return Settings.Get("enumSensorLocationSpider");
				case SensorLocation.ChainRing:
					return Settings.Get("enumSensorLocationChainRing");
				// Values not listed return the English literal "Unknown" rather than a translated
				// string.
				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Body sensor locations use a separate key family, so shared names such as Other and Chest
		/// resolve to different keys than in the method above.
		/// </summary>
		public static string ToString(BodySensorLocation type) {
			switch (type) {
				case BodySensorLocation.Other:
					return Settings.Get("enumBodySensorLocationOther");
				case BodySensorLocation.Chest:
					return Settings.Get("enumBodySensorLocationChest");
				case BodySensorLocation.Wrist:
					return Settings.Get("enumBodySensorLocationWrist");
				case BodySensorLocation.Finger:
					return Settings.Get("enumBodySensorLocationFinger");
				case BodySensorLocation.Hand:
					return Settings.Get("enumBodySensorLocationHand");
				case BodySensorLocation.EarLobe:
					return Settings.Get("enumBodySensorLocationEarLobe");
				case BodySensorLocation.Foot:
					return Settings.Get("enumBodySensorLocationFoot");
				default:
					return "Unknown";
			}
		}
	}
}
