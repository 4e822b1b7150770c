/*
 * The mobile running paired-devices screen; each of its source panels is built as a mobile
 * device-source view.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.Running.PlatformSpecific
{
    public class RunningPairedDevicesScreenMobile : RunningPairedDevicesScreenBase
    {
        protected override DeviceSourceViewBase CreateDeviceSourceView()
        {
            return Create<DeviceSourceViewMobile>(transform);
        }
    }
}
