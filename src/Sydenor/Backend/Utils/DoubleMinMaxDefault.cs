/*
 * Rounds the converted bounds and default of a double setting to a fixed number of decimal places.
 * The bounds are moved inward so that the rounded range does not reach past the real one.
 */
using PeldaRia.Utils.Units;
using System;

namespace Sydenor.Backend.Utils {
    public class DoubleMinMaxDefault : ConvertibleMinMaxDefault<double> {
        private readonly int decimalPlaces;

        public DoubleMinMaxDefault(double min, double max, double def, Func<double, Unit, Unit, double> convertFunction,
            Unit metricUnit, Unit englishUnit, int decimalPlaces = 0) : base(min, max, def, convertFunction,
            metricUnit, englishUnit) {
            this.decimalPlaces = decimalPlaces;
        }

        public override double GetMin(UnitSystem unitSystem = UnitSystem.Metric) {
            double min = base.GetMin(unitSystem);
            double rounded = Math.Round(min, decimalPlaces);
            // If rounding fell below the true minimum, one step of the last decimal place is
            // added: min 1.234 with 2 places rounds to 1.23, which is too low, so 1.24 is
            // returned.
            return rounded < min ? Math.Round(rounded + 1 / Math.Pow(10, decimalPlaces), decimalPlaces) : rounded;
        }

        public override double GetMax(UnitSystem unitSystem = UnitSystem.Metric) {
            double max = base.GetMax(unitSystem);
            double rounded = Math.Round(max, decimalPlaces);
            // This mirrors GetMin: max 5.678 with 2 places rounds to 5.68, which is above the
            // maximum, so 5.67 is returned.
            return rounded > max ? Math.Round(rounded - 1 / Math.Pow(10, decimalPlaces), decimalPlaces) : rounded;
        }

        public override double GetDefault(UnitSystem unitSystem = UnitSystem.Metric) {
            // The default is only rounded to nearest, and Math.Round's default midpoint rule sends
            // 2.5 to 2.
            return Math.Round(base.GetDefault(unitSystem), decimalPlaces);
        }
    }
}
