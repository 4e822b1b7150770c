using System;

namespace PeldaRia.Utils
{
    /// <summary>
    /// NextDouble is below 1, so the result lies in [minValue, maxValue) and maxValue itself is
    /// never returned.
    /// </summary>
    public static class RandomExtensions
    {
        /// <summary>
        /// Returns min..max double random number for System.Random.
        /// </summary>
        public static double NextDouble(this Random random, double minValue, double maxValue) =>
            random.NextDouble() * (maxValue - minValue) + minValue;
    } // class RandomExtensions
}
