/*
 * Holds the rider and bike weight in kilograms and converts them to and from the packet form. Both
 * values are scaled by 100 and stored as uint16.
 */
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.StagesCycling
{
    /// <summary>
    /// Rider and bike weight of the Stages weight operation: two uint16 values in 0.01 kg.
    /// </summary>
    public class SystemWeightParams : BaseParams
    {
        private const double WeightScale = 100d;

        public double UserWeight { get; }
        public double BikeWeight { get; }

        public SystemWeightParams(IDeviceEnvironment environment)
        {
            UserWeight = environment.UserWeight;
            BikeWeight = environment.BikeWeight;
        }

        public SystemWeightParams(byte[] data) : base(data, 4)
        {
            // The rider weight is at offset 0 and the bike weight at offset 2, for example 7550
            // becomes 75.5 kg.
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
            // For example, 75.5 kg becomes 7550 and 10.25 kg becomes 1025; the cast drops any
            // fractional hundredth.
            stream.Write((ushort) (UserWeight * WeightScale));
            stream.Write((ushort) (BikeWeight * WeightScale));
            return stream.GetBytes();
        }
    }
}
