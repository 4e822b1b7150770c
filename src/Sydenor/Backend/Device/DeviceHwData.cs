/*
 * Carries hardware details read from a device; every property starts null and can only be set by
 * code in the same assembly.
 */
using Sydenor.Backend.Device.Ble.DeviceInformation;

namespace Sydenor.Backend.Device
{
    public class DeviceHwData
    {
        public int? Battery { get; internal set; }
        public PnPId? PnPId { get; internal set; }
        public string Manufacturer { get; internal set; }
        public string Model { get; internal set; }
        public string Serial { get; internal set; }
        public string FwRevision { get; internal set; }
        public string HwRevision { get; internal set; }
        public string SwRevision { get; internal set; }
        public string Location { get; internal set; }
    }
}
