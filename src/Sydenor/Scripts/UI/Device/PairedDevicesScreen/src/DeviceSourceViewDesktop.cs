/*
 * Desktop variant of the device source view that keeps the base behaviour unchanged.
 */
namespace Sydenor.UI.Device
{
    public class DeviceSourceViewDesktop : DeviceSourceViewBase
    {
    }
}
