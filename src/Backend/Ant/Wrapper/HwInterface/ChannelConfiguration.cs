using System;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// Configuration of a slave channel to one ANT+ device: channel id, RF frequency and message period
    /// given by the ANT+ device profile of its device type.
    /// </summary>
    public class ChannelConfiguration
    {
        /// <summary>
        /// ANT+ frequency 2457 MHz (2400 + 57).
        /// </summary>
        public const byte AntPlusRfFrequency = 57;

        public AntChannelId ChannelId { get; }
        public byte RfFrequency { get; }

        /// <summary>
        /// Channel period in 1/32768 s.
        /// </summary>
        public ushort ChannelPeriod { get; }

        public ChannelConfiguration(AntChannelId channelId)
        {
            ChannelId = channelId;
            RfFrequency = AntPlusRfFrequency;
            ChannelPeriod = PeriodOf(channelId.DeviceTypeId);
        }

        private static ushort PeriodOf(AntDeviceType deviceType)
        {
            switch (deviceType)
            {
                case AntDeviceType.BikePower: return 8182;
                case AntDeviceType.FitnessEquipment: return 8192;
                case AntDeviceType.HeartRate: return 8070;
                case AntDeviceType.SpeedAndCadence: return 8086;
                case AntDeviceType.CadenceOnly: return 8102;
                case AntDeviceType.SpeedOnly: return 8118;
                case AntDeviceType.StrideSpeedAndDistance: return 8134;
                default: throw new ArgumentOutOfRangeException(nameof(deviceType), deviceType, "No ANT+ profile");
            }
        }

        public override string ToString()
        {
            return $"{ChannelId}, period: {ChannelPeriod}, rf: {RfFrequency}";
        }
    }
}
