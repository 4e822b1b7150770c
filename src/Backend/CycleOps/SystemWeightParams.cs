/*
 * Holds user and bike weight for a 4-byte payload of two unsigned 16-bit values in hundredths. It
 * is built from the device environment, from explicit weights, or parsed back from bytes.
 */
using System;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public class SystemWeightParams : BaseParams
    {
        private const double WeightScale = 100d;

        public double UserWeight { get; }
        public double BikeWeight { get; }

        public SystemWeightParams(IDeviceEnvironment environment) : this(environment.UserWeight,
            environment.BikeWeight)
        {
        }

        public SystemWeightParams(double userWeight, double bikeWeight)
        {
            // Clamping to 0..655.35 keeps every weight within the unsigned 16-bit encoding: 700 is
            // stored as 655.35 and -5 as 0.
            UserWeight = VTMath.Clamp(userWeight, 0d, ushort.MaxValue / WeightScale);
            BikeWeight = VTMath.Clamp(bikeWeight, 0d, ushort.MaxValue / WeightScale);
        }

        public SystemWeightParams(byte[] data) : base(data, 4)
        {
            UserWeight = BitConvertHelper.ToUInt16(data, 0) / WeightScale;
            BikeWeight = BitConvertHelper.ToUInt16(data, 2) / WeightScale;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (UserWeight.GetHashCode() * 397) ^ BikeWeight.GetHashCode();
            }
        }

        protected override byte[] GenerateBytes()
        {
            var stream = new MemoryStreamWriter();
            // Values are rounded rather than truncated, so 72.5 is sent as 7250.
            stream.Write((ushort) Math.Round(UserWeight * WeightScale));
            stream.Write((ushort) Math.Round(BikeWeight * WeightScale));

            return stream.GetBytes();
        }
    }
}
