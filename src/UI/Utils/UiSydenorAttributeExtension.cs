using System;
using Sydenor.Backend;
using Sydenor.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Device
{
    public static class UiSydenorAttributeExtension
    {
        public static UiSydenorAttribute ToUiAttribute(this SydenorAttribute attribute)
        {
            return attribute switch
            {
                SydenorAttribute.None => UiSydenorAttribute.None,
                SydenorAttribute.HeartRate => UiSydenorAttribute.HeartRate,
                SydenorAttribute.Cadence => UiSydenorAttribute.Cadence,
                SydenorAttribute.Speed => UiSydenorAttribute.Speed,
                SydenorAttribute.Power => UiSydenorAttribute.Power,
                _ => UiSydenorAttribute.None
            };
        }

        public static string[] FormatAttributeParts(this UiSydenorAttribute attribute, double value, UnitSystem unitSystem = UnitSystem.Metric)
        {
            return attribute switch
            {
                UiSydenorAttribute.None => new string[2],
                UiSydenorAttribute.HeartRate => Units.FormatHeartRateParts(value),
                UiSydenorAttribute.Cadence => Units.FormatCadenceParts(value),
                UiSydenorAttribute.Speed => Units.FormatSpeedParts(value, unitSystem),
                UiSydenorAttribute.Power => Units.FormatPowerParts(value),
                UiSydenorAttribute.PowerZone or UiSydenorAttribute.HeartRateZone => Units.FormatZoneParts((int)value),
                UiSydenorAttribute.Ftp => Units.FormatFtpParts(value),
                _ => throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null)
            };
        }

        public static string FormatAttributeValue(this UiSydenorAttribute attribute, double value, UnitSystem unitSystem = UnitSystem.Metric)
        {
            return attribute switch
            {
                UiSydenorAttribute.None => null,
                UiSydenorAttribute.HeartRate => Units.FormatHeartRateValue(value),
                UiSydenorAttribute.Cadence => Units.FormatCadenceValue(value),
                UiSydenorAttribute.Speed => Units.FormatSpeedValue(value, unitSystem),
                UiSydenorAttribute.Power => Units.FormatPowerValue(value),
                UiSydenorAttribute.PowerZone or UiSydenorAttribute.HeartRateZone => Units.FormatZone((int)value),
                UiSydenorAttribute.Ftp => Units.FormatFtpValue(value),
                UiSydenorAttribute.WKG => Units.FormatWkgValue(value),
                UiSydenorAttribute.Distance => Units.FormatDistanceParts(value, unitSystem)[0],
                _ => throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null)
            };
        }

        public static string FormatAttributeUnit(this UiSydenorAttribute attribute, UnitSystem unitSystem = UnitSystem.Metric)
        {
            return attribute switch
            {
                UiSydenorAttribute.None => null,
                UiSydenorAttribute.HeartRate => Unit.BeatsPerMinute.FormatUnit(),
                UiSydenorAttribute.Cadence => Unit.RevolutionsPerMinute.FormatUnit(),
                UiSydenorAttribute.Speed => (unitSystem == UnitSystem.Metric ? Unit.KilometersPerHour : Unit.MilesPerHour).FormatUnit(),
                UiSydenorAttribute.Power => Unit.Watt.FormatUnit(),
                UiSydenorAttribute.PowerZone or UiSydenorAttribute.HeartRateZone => Unit.One.FormatUnit(),
                UiSydenorAttribute.Ftp => Unit.Percent.FormatUnit(),
                _ => throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null)
            };
        }
    }
}
