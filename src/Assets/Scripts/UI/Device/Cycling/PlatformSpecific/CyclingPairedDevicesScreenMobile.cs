/*
 * Mobile version of the paired devices screen; its only difference is that it builds a
 * DeviceSourceViewMobile under its own transform.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.Cycling.PlatformSpecific
{
    public class CyclingPairedDevicesScreenMobile : CyclingPairedDevicesScreenBase
    {
        protected override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return Create<DeviceSourceViewMobile>(transform);
        }
    }
}
