using System;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Helper class to format unit values.
    /// </summary>
    public class UnitFormatter
    {
        /// <summary>
        /// Kilometer unit string.
        /// </summary>
        public const string UnitKilometer = "km";
        /// <summary>
        /// Meter unit string.
        /// </summary>
        public const string UnitMeter = "m";
        /// <summary>
        /// Mile unit string.
        /// </summary>
        public const string UnitMile = "mi";
        /// <summary>
        /// Feet unit string.
        /// </summary>
        public const string UnitFeet = "ft";

        /// <summary>
        /// Default unit format style.
        /// </summary>
        private const UnitFormat DefaultUnitFormat = UnitFormat.Style1;
        /// <summary>
        /// Default decimal places format style.
        /// </summary>
        private const DecimalPlacesFormat DefaultDecimalPlacesFormat = DecimalPlacesFormat.Fixed;

        /// <summary>
        /// Unit of value.
        /// </summary>
        public Unit Unit { get; set; }
        /// <summary>
        /// Decimal places to show in value.
        /// </summary>
        public int DecimalPlaces { get; set; }
        /// <summary>
        /// Decimal places format style.
        /// </summary>
        public DecimalPlacesFormat DecimalPlacesFormat { get; set; }

        /// <summary>
        /// Creates a UnitFormatter.
        /// </summary>
        /// <param name="unit">Unit of value.</param>
        /// <param name="decimalPlaces">Decimal places to show in value.</param>
        /// <param name="decimalPlacesFormat">Decimal places format style.</param>
        public UnitFormatter(Unit unit, int decimalPlaces, DecimalPlacesFormat decimalPlacesFormat = DecimalPlacesFormat.Fixed)
        {
            // decimalPlaces must be zero or more for the Floating style.
            Unit = unit;
            DecimalPlaces = decimalPlaces;
            DecimalPlacesFormat = decimalPlacesFormat;
        }

        /// <summary>
        /// Gets formatted value/unit of value as string array.
        /// </summary>
        /// <param name="value">Value to format.</param>
        /// <returns>String array of value/unit with two members: value, unit.</returns>
        public string[] FormatParts(double value)
        {
            string valueString = FormatValue(value);
            // Unit.None yields a null unit part and Unit.One an empty one.
            string unitString = FormatUnit(Unit);

            return new string[]
            {
                valueString,
                unitString
            };
        }

        /// <summary>
        /// Gets formatted value with unit.
        /// </summary>
        /// <param name="value">Value to format.</param>
        /// <param name="unitFormat">Unit format style.</param>
        /// <returns>Value with unit as string.</returns>
        public string Format(double value, UnitFormat unitFormat = DefaultUnitFormat)
        {
            string valueString = FormatValue(value);
            string unitString = FormatUnit(Unit);

            // With an empty unit, Style1 leaves a trailing space, e.g. "5 ".
            return Format(valueString, unitString, unitFormat);
        }

        /// <summary>
        /// Gets formatted value.
        /// </summary>
        /// <param name="value">Value to format.</param>
        /// <returns>Formatted value as string.</returns>
        public string FormatValue(double value)
        {
            return FormatValue(value, DecimalPlaces, DecimalPlacesFormat);
        }

        /// <summary>
        /// Gets formatted value/unit of value as string array.
        /// </summary>
        /// <param name="parts">Value/unit array to format.</param>
        /// <param name="unitFormat">Unit format style.</param>
        /// <returns>String formatted array value/unit with two members: value, unit.</returns>
        public static string Format(string[] parts, UnitFormat unitFormat = DefaultUnitFormat)
        {
            // parts must hold at least two entries: value first, then unit.
            return Format(parts[0], parts[1], unitFormat);
        }

        /// <summary>
        /// Gets formatted value with unit as string.
        /// </summary>
        /// <param name="valueString">Value string to format.</param>
        /// <param name="unitString">Unit string to format.</param>
        /// <param name="unitFormat">Unit format style.</param>
        /// <returns>Value with unit as string.</returns>
        public static string Format(string valueString, string unitString, UnitFormat unitFormat = DefaultUnitFormat)
        {
            // Style1 puts a space between value and unit, e.g. "12.5 km". Style2 joins them, e.g.
            // "12.5km". Unknown styles use Style1.
            switch (unitFormat)
            {
                case UnitFormat.Style1:
                    return $"{valueString} {unitString}";
                case UnitFormat.Style2:
                    return $"{valueString}{unitString}";
                default:
                    return $"{valueString} {unitString}";
            }
        }

        /// <summary>
        /// Gets formatted value.
        /// </summary>
        /// <param name="value">Value to format.</param>
        /// <param name="decimalPlaces">Decimal places to show in value.</param>
        /// <param name="decimalPlacesFormat">Decimal places format style.</param>
        /// <returns>Formatted value as string.</returns>
        public static string FormatValue(double value, int decimalPlaces, DecimalPlacesFormat decimalPlacesFormat = DecimalPlacesFormat.Fixed)
        {
            switch (decimalPlacesFormat)
            {
                case DecimalPlacesFormat.Fixed:
                    {
                        // Always prints exactly decimalPlaces digits, e.g. 3.1 with 2 gives
                        // "3.10". Uses the current culture, so the decimal separator can vary.
                        string formatStyle = "F" + decimalPlaces; // fixed decimal places
                        return value.ToString(formatStyle);
                    }
                case DecimalPlacesFormat.Floating:
                    {
                        // Prints up to decimalPlaces digits and drops trailing zeros, e.g. 3.10
                        // with 2 gives "3.1" and 3.0 gives "3". It uses the current culture.
                        var s = new string('#', decimalPlaces);
                        string format = $"{{0:0.{s}}}";
                        return string.Format(format, value);
                    }
                default:
                    // An unknown style returns null rather than a number.
                    return null;
            }
        }

        /// <summary>
        /// Gets formatted unit.
        /// </summary>
        /// <param name="unit">Unit to format.</param>
        /// <returns>Formatted value as string.</returns>
        public static string FormatUnit(Unit unit)
        {
            // Unit.None and units not listed return null, while Unit.One returns an empty string.
            // Unit symbols are fixed and not localized.
            switch (unit)
            {
                case Unit.None:
                    return null;
                case Unit.One:
                    return "";
                case Unit.Percent:
                    return "%";
                case Unit.Nanosecond:
                    return "ns";
                case Unit.Microsecond:
                    return "μs";
                case Unit.Millisecond:
                    return "ms";
                case Unit.Second:
                    return "s";
                case Unit.Minute:
                    return "min";
                case Unit.Hour:
                    return "h";
                case Unit.Day:
                    return "d";
                case Unit.Millimeter:
                    return "mm";
                case Unit.Centimeter:
                    return "cm";
                case Unit.Meter:
                    return UnitMeter;
                case Unit.Kilometer:
                    return UnitKilometer;
                case Unit.Inch:
                    return "in";
                case Unit.Feet:
                    return UnitFeet;
                case Unit.Mile:
                    return UnitMile;
                case Unit.Kilogram:
                    return "kg";
                case Unit.Pound:
                    return "lb";
                case Unit.Watt:
                    return "W";
                case Unit.Kilowatt:
                    return "kW";
                case Unit.WattPerKg:
                    return "W/kg";
                case Unit.PercentFtp:
                    return "% FTP";
                case Unit.Joule:
                    return "J";
                case Unit.Kilojoule:
                    return "kJ";
                case Unit.Megajoule:
                    return "MJ";
                case Unit.MetersPerSecond:
                    return "mps";
                case Unit.KilometersPerHour:
                    return "km/h";
                case Unit.MilesPerHour:
                    return "mi/h";
                case Unit.BeatsPerMinute:
                    return "bpm";
                case Unit.RevolutionsPerMinute:
                    return "rpm";
                case Unit.Fahrenheit:
                    return "\u00B0F";
                case Unit.Celcius:
                    return "\u00B0C";
                case Unit.Byte:
                    return "B";
                case Unit.Kilobyte:
                    return "kB";
                case Unit.Megabyte:
                    return "MB";
                case Unit.Gigabyte:
                    return "GB";
                case Unit.StepsPerMinute:
                    return "SPM";
                case Unit.MinutesPerKilometer:
                    return "min/km";
                case Unit.MinutesPerMile:
                    return "min/mi";
                default:
                    return null;
            }
        }
    }
}
