/*
 * Turns a stride sensor location into display text, looking up a localized string for each of the
 * four known locations.
 */
namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance
{
    public static class SdmStatusEnumToString
    {
        public static string ToString(SdmSensorLocation location)
        {
            switch (location)
            {
                case SdmSensorLocation.Laces: return I18n.Settings.Get("enumSdmSensorLocationLaces");
                case SdmSensorLocation.Midsole: return I18n.Settings.Get("enumSdmSensorLocationMidsole");
                case SdmSensorLocation.Other: return I18n.Settings.Get("enumSdmSensorLocationOther");
                case SdmSensorLocation.Ankle: return I18n.Settings.Get("enumSdmSensorLocationAnkle");
                // Any other value returns the fixed text "Unknown", which is not translated.
                default: return "Unknown";
            }
        }
    }
}
