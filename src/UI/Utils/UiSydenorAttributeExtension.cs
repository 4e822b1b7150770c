/*
 * Bridges backend attributes to UI attributes and formats UI attribute values for display.
 * ToUiAttribute maps only heart rate, cadence, speed and power, and turns everything else into
 * None; the device panel uses None to drop attributes it cannot show. The three formatters each
 * switch on the UI attribute and delegate to Units or UnitFormatter.
 */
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
            // None yields a two-element array of nulls. Zone values are truncated to int, so 3.7
            // becomes zone 3. WKG, Distance or any other unlisted value throws
            // ArgumentOutOfRangeException.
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
            // Unlike the parts and unit formatters, this one also handles WKG and Distance;
            // Distance takes the first element of the distance parts.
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
            // Speed uses km/h only for Metric and mph for any other unit system. Zones are
            // unitless (Unit.One) and FTP is a percentage. WKG and Distance throw here.
            return attribute switch
            {
                UiSydenorAttribute.None => null,
                UiSydenorAttribute.HeartRate => UnitFormatter.FormatUnit(Unit.BeatsPerMinute),
                UiSydenorAttribute.Cadence => UnitFormatter.FormatUnit(Unit.RevolutionsPerMinute),
                UiSydenorAttribute.Speed => UnitFormatter.FormatUnit(unitSystem == UnitSystem.Metric ? Unit.KilometersPerHour : Unit.MilesPerHour),
                UiSydenorAttribute.Power => UnitFormatter.FormatUnit(Unit.Watt),
                UiSydenorAttribute.PowerZone or UiSydenorAttribute.HeartRateZone => UnitFormatter.FormatUnit(Unit.One),
                UiSydenorAttribute.Ftp => UnitFormatter.FormatUnit(Unit.Percent),
                _ => throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null)
            };
        }
    }
}
