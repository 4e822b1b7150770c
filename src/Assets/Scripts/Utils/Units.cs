/*
 * Turns values held in base units (meters, joules, meters per second, kilograms, bytes, minutes
 * per kilometer) into display strings in the metric or English system through shared UnitFormatter
 * instances. Most quantities have a Parts method that returns a string array, a wrapper that joins
 * it with UnitFormatter.Format, and sometimes a Value method that returns only the number.
 * Distance, energy and memory pick a larger unit once the absolute value reaches a bound field, so
 * a negative value picks the same unit as its positive. Methods that take a UnitSystem return null
 * for anything other than Metric or English.
 */
using System;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.Utils
{
    public static class Units
    {
        public const string NA = "N/A";
        
        public static readonly UnitFormatter PercentFormatter = new UnitFormatter(Unit.Percent, 0);
        public static readonly UnitFormatter CentiMetersFormatter = new UnitFormatter(Unit.Centimeter, 0);
        public static readonly UnitFormatter MetersFormatter = new UnitFormatter(Unit.Meter, 0);
        public static readonly UnitFormatter KilometresFormatter =
            new UnitFormatter(Unit.Kilometer, 2);

        /// <summary>
        /// One kilometer in meters: metric distances below it use MetersFormatter, and 1500 m is
        /// converted to 1.5 km for KilometresFormatter.
        /// </summary>
        private static readonly double MetersBound =
            UnitConverter.ConvertLength(1, Unit.Kilometer, Unit.Meter);

        public static readonly UnitFormatter InchFormatter = new UnitFormatter(Unit.Inch, 0);
        public static readonly UnitFormatter FeetsFormatter = new UnitFormatter(Unit.Feet, 0);
        public static readonly UnitFormatter MilesFormatter =
            new UnitFormatter(Unit.Mile, 2);

        /// <summary>
        /// This bound is compared with the distance after conversion to feet, so English distances
        /// switch to miles at 1000 ft (304.8 m), well short of a mile.
        /// </summary>
        private static readonly double FeetsBound = 1000; // 0.19 miles

        public static readonly UnitFormatter JoulesFormatter = new UnitFormatter(Unit.Joule, 0);

        public static readonly UnitFormatter KilojoulesFormatter =
            new UnitFormatter(Unit.Kilojoule, 0);

        /// <summary>
        /// One kilojoule in joules: 999 J stays in joules, and 2500 J becomes 2.5 for
        /// KilojoulesFormatter.
        /// </summary>
        private static readonly double JoulesBound
            = UnitConverter.ConvertEnergy(1, Unit.Kilojoule, Unit.Joule);

        public static readonly UnitFormatter KilometersPerHourFormatter =
            new UnitFormatter(Unit.KilometersPerHour, 1, DecimalPlacesFormat.Fixed);

        public static readonly UnitFormatter MilesPerHourFormatter =
            new UnitFormatter(Unit.MilesPerHour, 1, DecimalPlacesFormat.Fixed);

        public static readonly UnitFormatter KilogramsFormatter =
            new UnitFormatter(Unit.Kilogram, 1, DecimalPlacesFormat.Floating);

        public static readonly UnitFormatter PoundsFormatter =
            new UnitFormatter(Unit.Pound, 1, DecimalPlacesFormat.Floating);

        public static readonly UnitFormatter WattsFormatter = new UnitFormatter(Unit.Watt, 0);
        public static readonly UnitFormatter WattKgFormatter = new UnitFormatter(Unit.WattPerKg, 1, DecimalPlacesFormat.Fixed);

        /// <summary>
        /// FormatWkgValue uses this formatter for values of 10 and above.
        /// </summary>
        public static readonly UnitFormatter WattKgAbove10Formatter =
            new UnitFormatter(Unit.WattPerKg, 0);

        public static readonly UnitFormatter BeatsPerMinuteFormatter =
            new UnitFormatter(Unit.BeatsPerMinute, 0);

        public static readonly UnitFormatter RevolutionsPerMinuteFormatter =
            new UnitFormatter(Unit.RevolutionsPerMinute, 0);

        public static readonly UnitFormatter StepsPerMinuteFormatter =
            new UnitFormatter(Unit.StepsPerMinute, 0);

        public static readonly UnitFormatter SlopeFormatter = new UnitFormatter(Unit.Percent, 1, DecimalPlacesFormat.Fixed);

        public static readonly UnitFormatter BytesFormatter =
            new UnitFormatter(Unit.Byte, 0);
        public static readonly UnitFormatter KilobytesFormatter =
            new UnitFormatter(Unit.Kilobyte, 0);
        public static readonly UnitFormatter MegabytesFormatter =
            new UnitFormatter(Unit.Megabyte, 1, DecimalPlacesFormat.Fixed);
        public static readonly UnitFormatter GigabytesFormatter =
            new UnitFormatter(Unit.Gigabyte, 2, DecimalPlacesFormat.Fixed);

        /// <summary>
        /// Each memory bound is the upper limit for the unit in its name. This one is one kilobyte
        /// in bytes, so smaller values print as bytes; the factor comes from UnitConverter.
        /// </summary>
        private static readonly double BytesBound =
            UnitConverter.ConvertInformation(1, Unit.Kilobyte, Unit.Byte);

        /// <summary>
        /// One megabyte in bytes: the upper limit for printing as kilobytes.
        /// </summary>
        private static readonly double KilobytesBound =
            UnitConverter.ConvertInformation(1, Unit.Megabyte, Unit.Byte);

        /// <summary>
        /// One gigabyte in bytes: the upper limit for printing as megabytes; anything larger prints
        /// as gigabytes.
        /// </summary>
        private static readonly double MegabytesBound =
            UnitConverter.ConvertInformation(1, Unit.Gigabyte, Unit.Byte);
        
        /// <summary>
        /// Metric tests meters against MetersBound directly. English converts to feet for the bound
        /// test and, past it, converts the original meters straight to miles rather than converting
        /// from the feet value.
        /// </summary>
        public static string[] FormatDistanceParts(double meters, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:
                {
                    if (Math.Abs(meters) < MetersBound)
                    {
                        return MetersFormatter.FormatParts(meters);
                    }

                    var kilometers = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Kilometer);
                    return KilometresFormatter.FormatParts(kilometers);
                }
                case UnitSystem.English:
                {
                    var feets = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);
                    if (Math.Abs(feets) < FeetsBound)
                    {
                        return FeetsFormatter.FormatParts(feets);
                    }

                    var miles = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Mile);
                    return MilesFormatter.FormatParts(miles);
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Extension on double, so callers can write distance.FormatDistance(system); a null parts
        /// array from an unknown system is passed on to UnitFormatter.Format.
        /// </summary>
        public static string FormatDistance(this double meters, UnitSystem unitSystem) =>
            UnitFormatter.Format(FormatDistanceParts(meters, unitSystem));

        /// <summary>
        /// Has no unit-system branch, since joules and kilojoules serve both systems.
        /// </summary>
        public static string[] FormatEnergyParts(double joules)
        {
            if (Math.Abs(joules) < JoulesBound)
            {
                return JoulesFormatter.FormatParts(joules);
            }

            var kilojoules = UnitConverter.ConvertEnergy(joules, Unit.Joule, Unit.Kilojoule);
            return KilojoulesFormatter.FormatParts(kilojoules);
        }

        public static string FormatEnergy(double joules) => UnitFormatter.Format(FormatEnergyParts(joules));

        /// <summary>
        /// Unlike distance, climb never moves to a larger unit: any elevation stays in meters or
        /// feet.
        /// </summary>
        public static string[] FormatClimbParts(double meters, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:
                    return MetersFormatter.FormatParts(meters);
                case UnitSystem.English:
                {
                    var feets = UnitConverter.ConvertLength(meters, Unit.Meter, Unit.Feet);
                    return FeetsFormatter.FormatParts(feets);
                }
                default:
                    return null;
            }
        }

        public static string FormatClimb(this double meters, UnitSystem unitSystem) =>
            UnitFormatter.Format(FormatClimbParts(meters, unitSystem));

        /// <summary>
        /// Input is in meters per second, e.g. 10 m/s becomes 36 km/h in metric or about 22.37 mph
        /// in English before formatting.
        /// </summary>
        public static string[] FormatSpeedParts(this double metersPerSecond, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:
                {
                    var kilometersPerHour = UnitConverter.ConvertSpeed(metersPerSecond,
                        Unit.MetersPerSecond, Unit.KilometersPerHour);
                    return KilometersPerHourFormatter.FormatParts(kilometersPerHour);
                }
                case UnitSystem.English:
                {
                    var milesPerHour = UnitConverter.ConvertSpeed(metersPerSecond,
                        Unit.MetersPerSecond, Unit.MilesPerHour);
                    return MilesPerHourFormatter.FormatParts(milesPerHour);
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Does the same conversion as FormatSpeedParts but returns only the formatted number,
        /// without the unit part.
        /// </summary>
        public static string FormatSpeedValue(double metersPerSecond, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:
                {
                    var kilometersPerHour = UnitConverter.ConvertSpeed(metersPerSecond,
                        Unit.MetersPerSecond, Unit.KilometersPerHour);
                    return KilometersPerHourFormatter.FormatValue(kilometersPerHour);
                }
                case UnitSystem.English:
                {
                    var milesPerHour = UnitConverter.ConvertSpeed(metersPerSecond,
                        Unit.MetersPerSecond, Unit.MilesPerHour);
                    return MilesPerHourFormatter.FormatValue(milesPerHour);
                }
                default:
                    return null;
            }
        }

        public static string FormatSpeed(this double metersPerSecond, UnitSystem unitSystem) =>
            UnitFormatter.Format(FormatSpeedParts(metersPerSecond, unitSystem));

        /// <summary>
        /// Input is in kilograms; English converts to pounds first, e.g. 70 kg is about 154.3 lb.
        /// </summary>
        public static string[] FormatWeightParts(this double weightKg, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:
                    return KilogramsFormatter.FormatParts(weightKg);
                case UnitSystem.English:
                {
                    var pounds = UnitConverter.ConvertMass(weightKg, Unit.Kilogram, Unit.Pound);
                    return PoundsFormatter.FormatParts(pounds);
                }
                default:
                    return null;
            }
        }

        public static string FormatWeight(double weightKg, UnitSystem unitSystem) =>
            UnitFormatter.Format(FormatWeightParts(weightKg, unitSystem));

        /// <summary>
        /// Height arrives in meters and is shown in centimeters or inches, e.g. 1.8 m becomes 180
        /// cm or about 70.9 in.
        /// </summary>
        public static string[] FormatHeightParts(this double heightM, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:
                {
                    var cm = UnitConverter.ConvertLength(heightM, Unit.Meter, Unit.Centimeter);
                    return CentiMetersFormatter.FormatParts(cm);
                }
                case UnitSystem.English:
                {
                    var inches = UnitConverter.ConvertLength(heightM, Unit.Meter, Unit.Inch);
                    return InchFormatter.FormatParts(inches);
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Power has a single unit for both systems and takes no UnitSystem.
        /// </summary>
        public static string[] FormatPowerParts(this double watts) => WattsFormatter.FormatParts(watts);
        public static string FormatPowerValue(double watts) => WattsFormatter.FormatValue(watts);

        public static string FormatPower(double watts) => UnitFormatter.Format(FormatPowerParts(watts));

        /// <summary>
        /// The slope is handed to SlopeFormatter as is, with no conversion.
        /// </summary>
        public static string[] FormatSlopeParts(double slope) => SlopeFormatter.FormatParts(slope);

        public static string FormatSlope(this double slope) => UnitFormatter.Format(FormatSlopeParts(slope));

        public static string[] FormatHeartRateParts(double beatsPerMinute) =>
            BeatsPerMinuteFormatter.FormatParts(beatsPerMinute);
        public static string FormatHeartRateValue(double beatsPerMinute) =>
            BeatsPerMinuteFormatter.FormatValue(beatsPerMinute);

        public static string FormatHeartRate(double beatsPerMinute) => UnitFormatter.Format(FormatHeartRateParts(beatsPerMinute));

        public static string[] FormatCadenceParts(double revolutionsPerMinute) =>
            RevolutionsPerMinuteFormatter.FormatParts(revolutionsPerMinute);
        public static string FormatCadenceValue(double revolutionsPerMinute) =>
            RevolutionsPerMinuteFormatter.FormatValue(revolutionsPerMinute);

        public static string FormatCadence(double revolutionsPerMinute) => UnitFormatter.Format(FormatCadenceParts(revolutionsPerMinute));

        public static string[] FormatStepsPerMinuteParts(double stepsPerMinute) =>
            StepsPerMinuteFormatter.FormatParts(stepsPerMinute);

        public static string FormatStepsPerMinuteValue(double stepsPerMinute) =>
            StepsPerMinuteFormatter.FormatValue(stepsPerMinute);

        public static string FormatStepsPerMinute(double stepsPerMinute) => UnitFormatter.Format(FormatStepsPerMinuteParts(stepsPerMinute));

        /// <summary>
        /// Builds the pair itself: the time text from FormatPaceValue plus the unit label for the
        /// system. For an unknown system, both the text and the result are null.
        /// </summary>
        public static string[] FormatPaceParts(double minutesPerKilometer, UnitSystem unitSystem)
        {
            var paceStr = FormatPaceValue(minutesPerKilometer, unitSystem);
            switch (unitSystem)
            {
                case UnitSystem.Metric:
                    return new[] {paceStr, UnitFormatter.FormatUnit(Unit.MinutesPerKilometer)};
                case UnitSystem.English:
                    return new[] {paceStr, UnitFormatter.FormatUnit(Unit.MinutesPerMile)};
                default:
                    return null;
            }
        }

        public static string FormatPaceValue(double minutesPerKilometer, UnitSystem unitSystem)
        {
            switch (unitSystem)
            {
                case UnitSystem.Metric:
                    // Minutes per kilometer times 60 gives seconds per kilometer for
                    // TimeFormatter, e.g. 5.5 min/km becomes 330 s.
                    return TimeFormatter.Format(minutesPerKilometer * 60, TimeFormat.Style3);
                case UnitSystem.English:
                    // Converts to minutes per mile before scaling to seconds, e.g. 5 min/km is
                    // about 8.05 min/mile, which is about 483 s.
                    return TimeFormatter.Format(UnitConverter.ConvertPace(minutesPerKilometer,
                        Unit.MinutesPerKilometer, Unit.MinutesPerMile) * 60, TimeFormat.Style3);
                default:
                    return null;
            }
        }

        public static string FormatPace(double minutesPerKilometer, UnitSystem unitSystem) =>
            UnitFormatter.Format(FormatPaceParts(minutesPerKilometer, unitSystem));

        /// <summary>
        /// The checks cascade from the smallest bound upward, so each value takes the first unit
        /// whose upper limit it stays below, e.g. a value of at least one kilobyte but under one
        /// megabyte is converted to kilobytes.
        /// </summary>
        public static string[] FormatMemoryParts(double bytes)
        {
            if (Math.Abs(bytes) < BytesBound)
            {
                return BytesFormatter.FormatParts(bytes);
            }

            if (Math.Abs(bytes) < KilobytesBound)
            {
                var kibibytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Kilobyte);
                return KilobytesFormatter.FormatParts(kibibytes);
            }

            if (Math.Abs(bytes) < MegabytesBound)
            {
                var mebibytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Megabyte);
                return MegabytesFormatter.FormatParts(mebibytes);
            }

            var gibibytes = UnitConverter.ConvertInformation(bytes, Unit.Byte, Unit.Gigabyte);
            return GigabytesFormatter.FormatParts(gibibytes);
        }

        public static string FormatMemory(double bytes) => UnitFormatter.Format(FormatMemoryParts(bytes));

        /// <summary>
        /// The zone label is paired with the unit text for Unit.One, so zones fit the same parts
        /// shape as the other quantities.
        /// </summary>
        public static string[] FormatZoneParts(int zoneIndex) 
            => new[] {FormatZone(zoneIndex), UnitFormatter.FormatUnit(Unit.One)};

        /// <summary>
        /// Zone indexes start at zero and are shown from one: index 0 gives "Z1", 4 gives "Z5", and
        /// -1 gives "Z0".
        /// </summary>
        public static string FormatZone(int zoneIndex) => "Z" + (zoneIndex + 1);

        public static string[] FormatFtpParts(double ftpPercent) => FtpFormatter.FormatParts(ftpPercent);
        public static string FormatFtpValue(double ftpPercent) => FtpFormatter.FormatValue(ftpPercent);

        public static string FormatFtp(double ftpPercent) => UnitFormatter.Format(FormatFtpParts(ftpPercent));

        /// <summary>
        /// This field is declared after the methods that use it. That works because static field
        /// initializers have run by the time any of those methods reads it.
        /// </summary>
        public static readonly UnitFormatter FtpFormatter = new UnitFormatter(Unit.PercentFtp, 0);
        public static readonly UnitFormatter TssFormatter = new UnitFormatter(Unit.Tss, 0);

        public static string[] FormatWkgParts(double wkgValue) => WattKgFormatter.FormatParts(wkgValue);

        /// <summary>
        /// The test uses the raw value, so 10.0 and 12.4 take WattKgAbove10Formatter while 9.9
        /// keeps WattKgFormatter.
        /// </summary>
        public static string FormatWkgValue(double wkgValue) =>
            wkgValue >= 10
                ? WattKgAbove10Formatter.FormatValue(wkgValue) // prevent values like '10.0' in Wkg column.
                : WattKgFormatter.FormatValue(wkgValue);

        /// <summary>
        /// This goes through FormatWkgParts, which always uses WattKgFormatter, so unlike
        /// FormatWkgValue it has no branch at 10.
        /// </summary>
        public static string FormatWkg(double wkgValue) => UnitFormatter.Format(FormatWkgParts(wkgValue));
    }
}
