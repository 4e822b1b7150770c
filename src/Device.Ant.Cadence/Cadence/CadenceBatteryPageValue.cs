/*
 * The battery page passes byte 2 as fractional voltage and byte 3 as the descriptive bit field,
 * with no battery identifier.
 */
using Sydenor.Backend.Device.Ant.Common;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public class CadenceBatteryPageValue : BaseCadencePageValue
    {
        public BatteryStatus BatteryStatus { get; }

        public CadenceBatteryPageValue(byte[] data) : base(data)
        {
            BatteryStatus = new BatteryStatus(null, data[2], data[3]);
        }
    }
}
