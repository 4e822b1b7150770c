/*
 * Stores an inclusive range with a fallback default, and any value outside the range is replaced
 * whole by that default.
 */
using System;

namespace Sydenor.Backend.Utils {
    public class MinMaxDefault<T> where T : IComparable<T> {
        public readonly T Min;
        public readonly T Max;
        public readonly T Default;

        public MinMaxDefault(T min, T max, T def) {
            Min = min;
            Max = max;
            Default = def;
        }

        public bool IsValid(T value) {
            return value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0;
        }

        /// <summary>
        /// With min 0, max 10 and default 5, an input of 11 gives 5 and an input of 10 stays 10.
        /// </summary>
        public T GetValidOrDefault(T value) {
            if (!IsValid(value)) {
                return Default;
            }

            return value;
        }
    }
}
