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
            return Math.Round(base.GetMin(unitSystem) + 0.5 / Math.Pow(10, decimalPlaces), decimalPlaces);
        }

        public override double GetMax(UnitSystem unitSystem = UnitSystem.Metric) {
            return Math.Round(base.GetMax(unitSystem) - 0.5 / Math.Pow(10, decimalPlaces), decimalPlaces);
        }

        public override double GetDefault(UnitSystem unitSystem = UnitSystem.Metric) {
            return Math.Round(base.GetDefault(unitSystem), decimalPlaces);
        }
    }
}
