namespace Sydenor.Backend.Device.Ant.HeartRate
{
    /// <summary>
    /// Page 0x07: byte 1 battery level in percent (0xFF invalid).
    /// </summary>
    public class HeartRateBatteryPageValue : BaseHeartRatePageValue
    {
        private const byte InvalidBatteryLevel = 0xFF;

        public int? BatteryLevel { get; }

        public HeartRateBatteryPageValue(byte[] data) : base(data)
        {
            if (data[1] != InvalidBatteryLevel)
            {
                BatteryLevel = data[1];
            }
        }
    }
}
