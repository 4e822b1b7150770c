/*
 * Speed page that also reads battery status from bytes 2 and 3, passing null as the first
 * BatteryStatus argument.
 */
using Sydenor.Backend.Device.Ant.Common;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public class SpeedBatteryPageValue : BaseSpeedPageValue
    {
        public BatteryStatus BatteryStatus { get; }
        
        public SpeedBatteryPageValue(byte[] data) : base(data)
        {
            BatteryStatus = new BatteryStatus(null, data[2], data[3]);
        }
    }
}
