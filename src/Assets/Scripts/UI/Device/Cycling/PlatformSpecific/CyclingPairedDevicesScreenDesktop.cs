/*
 * Desktop version of the paired devices screen; its only difference is that it builds a
 * DeviceSourceViewDesktop under its own transform.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.Cycling.PlatformSpecific
{
    public class CyclingPairedDevicesScreenDesktop : CyclingPairedDevicesScreenBase
    {
        protected override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return Create<DeviceSourceViewDesktop>(transform);
        }
    }
}
