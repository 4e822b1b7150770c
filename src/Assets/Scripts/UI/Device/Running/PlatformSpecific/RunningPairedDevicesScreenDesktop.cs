/*
 * The desktop running paired-devices screen; each source panel is a desktop device-source view.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Device.Running.PlatformSpecific
{
    public class RunningPairedDevicesScreenDesktop : RunningPairedDevicesScreenBase
    {
        protected override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return Create<DeviceSourceViewDesktop>(transform);
        }
    }
}
