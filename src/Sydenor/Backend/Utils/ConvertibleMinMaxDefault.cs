/*
 * Holds a minimum, maximum and default in metric units, and can report them or check values
 * against them in either metric or English units. Each English figure is produced on demand by
 * passing the stored metric value through the supplied conversion function, from the metric unit
 * to the English unit. Nothing converted is cached.
 */
using PeldaRia.Utils.Units;
using System;

namespace Sydenor.Backend.Utils {
    public class ConvertibleMinMaxDefault<T> : MinMaxDefault<T> where T : IComparable<T> {
        private readonly Unit metricUnit;
        private readonly Unit englishUnit;

        /// <summary>
        /// Called as (value, fromUnit, toUnit), both for the bound lookups and for Convert.
        /// </summary>
        private readonly Func<T, Unit, Unit, T> convertFunction;

        public ConvertibleMinMaxDefault(T min, T max, T def, Func<T, Unit, Unit, T> convertFunction, Unit metricUnit,
            Unit englishUnit) : base(min, max, def) {
            this.convertFunction = convertFunction;
            this.metricUnit = metricUnit;
            this.englishUnit = englishUnit;
        }

        /// <summary>
        /// The bounds are converted into the caller's system before the inclusive comparison, so an
        /// English value is checked against English bounds; with Min 10, an English check compares
        /// against convertFunction(10, metricUnit, englishUnit).
        /// </summary>
        public bool IsValid(T value, UnitSystem unitSystem = UnitSystem.Metric) {
            return value.CompareTo(Value(Min, unitSystem)) >= 0 && value.CompareTo(Value(Max, unitSystem)) <= 0;
        }

        /// <summary>
        /// When both systems match, the same unit is passed as source and target, and the result is
        /// whatever the conversion function returns for that pair.
        /// </summary>
        public T Convert(T value, UnitSystem fromSystem, UnitSystem toSystem = UnitSystem.Metric) {
            return convertFunction(value, GetUnit(fromSystem), GetUnit(toSystem));
        }

        public virtual T GetMin(UnitSystem unitSystem = UnitSystem.Metric) {
            return Value(Min, unitSystem);
        }

        public virtual T GetMax(UnitSystem unitSystem = UnitSystem.Metric) {
            return Value(Max, unitSystem);
        }

        public virtual T GetDefault(UnitSystem unitSystem = UnitSystem.Metric) {
            return Value(Default, unitSystem);
        }

        private T Value(T value, UnitSystem unitSystem) {
            return unitSystem == UnitSystem.Metric ? value : convertFunction(value, metricUnit, englishUnit);
        }

        private Unit GetUnit(UnitSystem unitSystem) {
            return unitSystem == UnitSystem.Metric ? metricUnit : englishUnit;
        }
    }
}
