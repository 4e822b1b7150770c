/*
 * Decodes a combined speed-and-cadence page in which bytes 0 to 3 hold the cadence event time and
 * count and bytes 4 to 7 hold the wheel event time and count, each read as a 16-bit value. Byte 0
 * here is part of the cadence time, not a page number, and the page reports success as its command
 * response.
 */
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.SpeedAndCadence
{
    public class SpeedAndCadencePageValue : BasePageValue
    {
        public Revolution CadenceRevolution { get; }
        public Revolution SpeedRevolution { get; }

        public SpeedAndCadencePageValue(byte[] data) : base(AntDeviceType.SpeedAndCadence, data)
        {
            CadenceRevolution = new Revolution
            {
                Count = BitConvertHelper.ToUInt16(data, 2),
                RawTime = BitConvertHelper.ToUInt16(data, 0)
            };

            SpeedRevolution = new Revolution
            {
                Count = BitConvertHelper.ToUInt16(data, 6),
                RawTime = BitConvertHelper.ToUInt16(data, 4)
            };
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            return CommandResponseCode.Success;
        }
    }
}
