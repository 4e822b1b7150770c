namespace Sydenor.Backend.Device.Ant.Common
{
    /// <summary>
    /// ANT+ battery status (common page 0x52 / device specific battery pages): descriptive bit field,
    /// bits 4-6 hold the battery status (1 new, 2 good, 3 ok, 4 low, 5 critical, 7 invalid).
    /// </summary>
    public class BatteryStatus
    {
        /// <summary>
        /// Battery level estimated from the battery status, null if invalid.
        /// </summary>
        public int? BatteryLevel { get; }

        public BatteryStatus(byte? batteryIdentifier, byte fractionalVoltage, byte descriptiveBitField)
        {
            switch ((descriptiveBitField >> 4) & 0x07)
            {
                case 1:
                    BatteryLevel = 100;
                    break;
                case 2:
                    BatteryLevel = 75;
                    break;
                case 3:
                    BatteryLevel = 50;
                    break;
                case 4:
                    BatteryLevel = 25;
                    break;
                case 5:
                    BatteryLevel = 0;
                    break;
            }
        }
    }
}
