using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    /// <summary>
    /// Common part of all heart rate pages: bytes 4-7 carry heart beat event time, heart beat count and computed heart rate.
    /// </summary>
    public abstract class BaseHeartRatePageValue : BasePageValue
    {
        public static HeartRatePage ParsePageType(byte b)
        {
            return (HeartRatePage)(byte)(b & 0x7F);
        }

        public HeartRatePage Page { get; }

        /// <summary>
        /// Computed heart rate in bpm, 0 is invalid.
        /// </summary>
        public byte HeartRate { get; }

        protected BaseHeartRatePageValue(byte[] data) : base(AntDeviceType.HeartRate, data)
        {
            Page = ParsePageType(RawData[0]);
            HeartRate = BitConvertHelper.ToUInt8(data, 7);
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            return CommandResponseCode.Success;
        }
    }
}
