/*
 * The desktop selected-device view, using the base behaviour unchanged.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class SelectedDeviceViewDesktop : SelectedDeviceViewBase
    {
    }
}
