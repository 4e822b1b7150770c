/*
 * Base for every speed-sensor page: it reads the page number from byte 0 and a wheel revolution
 * event from bytes 4 to 7 (time, then count, each 16 bits), which subclasses extend with
 * page-specific fields, and it reports success as its command response.
 */
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public abstract class BaseSpeedPageValue : BasePageValue
    {
        /// <summary>
        /// Masks off the top bit with 0x7F, so bytes 0x82 and 0x02 both parse as page 2.
        /// </summary>
        public static SpeedPage ParsePageType(byte b)
        {
            return (SpeedPage)(byte)(b & 0x7F);
        }

        public Revolution SpeedRevolution { get; }
        public SpeedPage Page { get; }

        protected BaseSpeedPageValue(byte[] data) : base(AntDeviceType.SpeedOnly, data)
        {
            Page = ParsePageType(RawData[0]);

            SpeedRevolution = new Revolution
            {
                RawTime = BitConvertHelper.ToUInt16(data, 4),
                Count = BitConvertHelper.ToUInt16(data, 6)
            };
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            return CommandResponseCode.Success;
        }
    }
}
