/*
 * Reads the offset from a CTF calibration response page after checking its message id.
 */
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public class CtfCalibrationResponseMainDataPageValue : CtfCalibrationMainDataPageValue
    {
        public ushort Offset { get; }

        public CtfCalibrationResponseMainDataPageValue(byte[] data)
            : base(data)
        {
            this.CheckCalibrationMessageId(CtfCalibrationMessageId.Offset0X01);
            // The offset comes from the 16-bit value at byte 6, passed through SwapBytes as the
            // main data page fields are.
            this.Offset = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 6));
        }
    }
}
