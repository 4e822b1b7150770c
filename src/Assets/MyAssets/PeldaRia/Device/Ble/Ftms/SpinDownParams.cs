/*
 * Decodes the four-byte spin-down response into its low and high target speeds in km/h, and
 * encodes them back in the same layout.
 */
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Response parameter of the Spin Down Control op code: target speed range in km/h (resolution 0.01).
    /// </summary>
    public class SpinDownParams : BaseParams
    {
        public double TargetSpeedLow { get; }
        public double TargetSpeedHigh { get; }

        public SpinDownParams(byte[] data)
            : base(data, 4)
        {
            // Raw 2000 gives 20.00 km/h.
            TargetSpeedLow = BitConvertHelper.ToUInt16(data, index: 0) / 100d;
            TargetSpeedHigh = BitConvertHelper.ToUInt16(data, index: 2) / 100d;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (TargetSpeedLow.GetHashCode() * 397) ^ TargetSpeedHigh.GetHashCode();
            }
        }

        protected override byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
            // The cast truncates toward zero, so 20.009 km/h gives 2000.
            writer.Write((ushort)(TargetSpeedLow * 100));
            writer.Write((ushort)(TargetSpeedHigh * 100));
            return writer.GetBytes();
        }
    }
}
