/*
 * Holds rider and bike weight, clamped to 0..150 and 0..50, and encodes each rounded to a whole
 * byte. EliteService compares instances to decide whether the weight must be written again.
 */
#region

using System;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

#endregion

namespace Sydenor.Backend.Device.Ble.Elite
{
    public class SystemWeightParams : BaseParams
    {
        private const double RiderWeightMin = 0;
        private const double RiderWeightMax = 150;

        public double RiderWeight { get; }

        private const double BikeWeightMin = 0;
        private const double BikeWeightMax = 50;
        public double BikeWeight { get; }

        public SystemWeightParams(IDeviceEnvironment environment)
            : this(environment.UserWeight, environment.BikeWeight)
        {
        }

        public SystemWeightParams(double userWeight, double bikeWeight)
        {
            // Clamping happens here, so both comparisons and bytes see the bounded values; for
            // example, 180 becomes 150.
            RiderWeight = VTMath.Clamp(userWeight, RiderWeightMin, RiderWeightMax);
            BikeWeight = VTMath.Clamp(bikeWeight, BikeWeightMin, BikeWeightMax);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (RiderWeight.GetHashCode() * 397) ^ BikeWeight.GetHashCode();
            }
        }

        protected override byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
            // Rounded to whole units, so 75.4 becomes 75 and 9.6 becomes 10. The clamped ranges
            // keep both values within a byte.
            writer.Write((byte) Math.Round(RiderWeight));
            writer.Write((byte) Math.Round(BikeWeight));
            return writer.GetBytes();
        }
    }
}
