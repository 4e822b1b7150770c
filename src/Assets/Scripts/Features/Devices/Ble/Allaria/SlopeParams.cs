/*
 * Holds a grade as a fraction, clamped to the range -1..0.9999 on construction, and encodes it as
 * an unsigned 16-bit offset value.
 */
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Allaria {
    public class SlopeParams : BaseParams {
        private const double SlopeMin = -1d;
        private const double SlopeMax = 0.9999;

        public double Slope { get; }

        public SlopeParams(SimModeParameters parameters) : this(parameters.Slope) { }

        public SlopeParams(double targetSlope) {
            if (targetSlope < SlopeMin) {
                targetSlope = SlopeMin;
            }

            if (targetSlope > SlopeMax) {
                targetSlope = SlopeMax;
            }

            Slope = targetSlope;
        }

        public SlopeParams(byte[] data) : base(data, 2) {
            Slope = BitConvertHelper.ToUInt16(data, 0) / 32768d - 1d;
        }

        public override int GetHashCode() {
            return Slope.GetHashCode();
        }

        protected override byte[] GenerateBytes() {
            // Adding 1 and scaling by 32768 maps -1 to 0 and 0.9999 to 65532, so the upper clamp
            // keeps the value inside ushort. For example, a grade of 0.05 gives 34406, which the
            // byte constructor decodes back to about 0.04999.
            var slope = (ushort)((VTMath.Clamp(Slope, SlopeMin, SlopeMax) + 1d) * 32768d);
            var streamWriter = new MemoryStreamWriter();

            streamWriter.Write(slope);

            return streamWriter.GetBytes();
        }
    }
}
