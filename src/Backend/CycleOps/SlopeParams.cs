/*
 * Holds a slope target with the user weight, encoded as two signed 16-bit values: weight in
 * hundredths first, then slope in thousandths, the same order the byte constructor reads.
 */
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public class SlopeParams : BaseParams
    {
        public double Slope { get; }
        public double UserWeight { get; }

        public SlopeParams(double targetSlope, double userWeight)
        {
            Slope = targetSlope;
            UserWeight = userWeight;
        }

        public SlopeParams(byte[] data) : base(data, 4)
        {
            UserWeight = BitConvertHelper.ToInt16(data, 0) / 100d;
            Slope = BitConvertHelper.ToInt16(data, 2) / 1000d;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Slope.GetHashCode() * 397) ^ UserWeight.GetHashCode();
            }
        }

        protected override byte[] GenerateBytes()
        {
            // Casts truncate, so weight 75.5 becomes 7550 and slope 2.5 becomes 2500. Only weights
            // up to 327.67 and slopes within ±32.767 fit.
            short sendingUserWeight = (short) (UserWeight * 100);
            short sendingSlope = (short) (Slope * 1000);
            var stream = new MemoryStreamWriter();
            stream.Write(sendingUserWeight);
            stream.Write(sendingSlope);

            return stream.GetBytes();
        }
    }
}
