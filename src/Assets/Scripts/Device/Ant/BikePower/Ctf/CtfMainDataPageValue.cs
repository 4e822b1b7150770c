/*
 * Parses a CTF main data page into a CrankTorqueFrequency value after confirming the page id.
 */
using PeldaRia.Utils;
using Sydenor.Backend.Device.Ant.Common;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public class CtfMainDataPageValue : BaseBikePowerPageValue
    {
        public CrankTorqueFrequency CrankTorqueFrequency { get; }

        /// <summary>
        /// see http://www.thisisant.com/resources/bicycle-power/ Bicycle Power Profile / Common Data Pages / 0x20 CTF Main Data Page
        /// </summary>
        public CtfMainDataPageValue(byte[] data) : base(data)
        {
            this.CheckPage(BikePowerPage.CtfMainData0x20);
            // Byte 1 is the sequence; the three 16-bit fields at bytes 2, 4 and 6 are each passed
            // through SwapBytes before use.
            var sequence = BitConvertHelper.ToUInt8(data, 1);
            var slope = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 2));
            var timeStamp = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 4));
            var torqueTicksStamp = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 6));
            // Slope, time stamp and torque tick stamp are passed in that order with the sequence,
            // for CrankTorqueFrequencyComputation to process.
            this.CrankTorqueFrequency = new CrankTorqueFrequency(sequence, slope, timeStamp, torqueTicksStamp);
        }
    }
}
