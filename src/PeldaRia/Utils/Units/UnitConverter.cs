/*
 * Converts a value between two units of one quantity. Each quantity has a table of unit sizes in
 * its base unit, and each public method picks one table. A conversion multiplies by the source
 * unit's size and divides by the target unit's size. A unit missing from the chosen table throws.
 * Speed to pace first reduces the speed to meters per second and then inverts it.
 */
using System;
using System.Collections.Generic;

namespace PeldaRia.Utils.Units
{
	/// <summary>
	/// Converts values between units of the same quantity.
	/// </summary>
	public static class UnitConverter
	{
		// Size of each unit in the base unit of its quantity.
		static readonly Dictionary<Unit, double> Lengths = new Dictionary<Unit, double> {
			{ Unit.Millimeter, 0.001 },
			{ Unit.Centimeter, 0.01 },
			{ Unit.Meter, 1 },
			{ Unit.Kilometer, 1000 },
			{ Unit.Inch, 0.0254 },
			{ Unit.Feet, 0.3048 },
			{ Unit.Mile, 1609.344 },
		};

		/// <summary>
		/// Sizes in kilograms.
		/// </summary>
		static readonly Dictionary<Unit, double> Masses = new Dictionary<Unit, double> {
			{ Unit.Kilogram, 1 },
			{ Unit.Pound, 0.45359237 },
		};

		/// <summary>
		/// Sizes in meters per second, so a kilometer per hour is 1000 / 3600 ≈ 0.2778; 36 km/h
		/// gives 36 × 0.2778 = 10 m/s.
		/// </summary>
		static readonly Dictionary<Unit, double> Speeds = new Dictionary<Unit, double> {
			{ Unit.MetersPerSecond, 1 },
			{ Unit.KilometersPerHour, 1000.0 / 3600 },
			{ Unit.MilesPerHour, 1609.344 / 3600 },
		};

		// Seconds per meter.
		static readonly Dictionary<Unit, double> Paces = new Dictionary<Unit, double> {
			{ Unit.MinutesPerKilometer, 60.0 / 1000 },
			{ Unit.MinutesPerMile, 60.0 / 1609.344 },
		};

		static readonly Dictionary<Unit, double> Energies = new Dictionary<Unit, double> {
			{ Unit.Joule, 1 },
			{ Unit.Kilojoule, 1e3 },
			{ Unit.Megajoule, 1e6 },
		};

		/// <summary>
		/// Sizes in seconds.
		/// </summary>
		static readonly Dictionary<Unit, double> Times = new Dictionary<Unit, double> {
			{ Unit.Nanosecond, 1e-9 },
			{ Unit.Microsecond, 1e-6 },
			{ Unit.Millisecond, 1e-3 },
			{ Unit.Second, 1 },
			{ Unit.Minute, 60 },
			{ Unit.Hour, 3600 },
			{ Unit.Day, 86400 },
		};

		// Binary multiples (kibibyte, mebibyte, gibibyte).
		static readonly Dictionary<Unit, double> Information = new Dictionary<Unit, double> {
			{ Unit.Byte, 1 },
			{ Unit.Kilobyte, 1024 },
			{ Unit.Megabyte, 1024.0 * 1024 },
			{ Unit.Gigabyte, 1024.0 * 1024 * 1024 },
		};

		public static double ConvertLength(double value, Unit from, Unit to) => Convert(Lengths, value, from, to);

		public static double ConvertMass(double value, Unit from, Unit to) => Convert(Masses, value, from, to);

		public static double ConvertSpeed(double value, Unit from, Unit to) => Convert(Speeds, value, from, to);

		public static double ConvertPace(double value, Unit from, Unit to) => Convert(Paces, value, from, to);

		public static double ConvertEnergy(double value, Unit from, Unit to) => Convert(Energies, value, from, to);

		public static double ConvertTime(double value, Unit from, Unit to) => Convert(Times, value, from, to);

		public static double ConvertInformation(double value, Unit from, Unit to) => Convert(Information, value, from, to);

		/// <summary>
		/// Converts a speed to the pace (time per distance) of the same motion.
		/// </summary>
		public static double ConvertSpeedToPace(double value, Unit speedUnit, Unit paceUnit)
		{
			double metersPerSecond = ConvertSpeed(value, speedUnit, Unit.MetersPerSecond);
			// Inverting meters per second gives seconds per meter, which is then divided by the
			// pace unit's size. For example, 10 m/s gives 0.1 s/m, and 0.1 / 0.06 ≈ 1.667 minutes
			// per kilometer. A speed of zero gives positive infinity from double division.
			return 1 / metersPerSecond / Factor(Paces, paceUnit);
		}

		static double Convert(Dictionary<Unit, double> factors, double value, Unit from, Unit to)
		{
			// Equal units return the value before any table lookup, so this case does not throw
			// even for a unit of another quantity.
			if (from == to)
				return value;

			return value * Factor(factors, from) / Factor(factors, to);
		}

		static double Factor(Dictionary<Unit, double> factors, Unit unit)
		{
			// Any unit that is not in the chosen table lands here.
			if (!factors.TryGetValue(unit, out double factor))
				throw new ArgumentOutOfRangeException(nameof(unit), unit, "Unit of another quantity");

			return factor;
		}
	}
}
