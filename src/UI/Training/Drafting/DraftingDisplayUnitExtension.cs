/*
 * Maps each drafting display unit to its localized settings label, Percent and Watt through
 * I18n.Settings keys, and any other value to a fixed fallback text.
 */
namespace Sydenor.UI.Training.Drafting
{
    public static class DraftingDisplayUnitExtension
    {
        public static string HumanReadableValue(this DraftingDisplayUnit thiz)
        {
            switch (thiz)
            {
                case DraftingDisplayUnit.Percent:
                    return I18n.Settings.Get("settingsDraftingSavingPercent");
                case DraftingDisplayUnit.Watt:
                    return I18n.Settings.Get("settingsDraftingSavingWatt");
                default:
                    return "Unknown value";
            }
        }
    }
}
