/*
 * Formats a device as "address [interface, name]" for debug output.
 */
#nullable enable

namespace Sydenor.Backend.Device.Extensions
{
    public static class DeviceInfoExtension
    {
        public static string DebugString(this DeviceInfo info)
        {
            return $"{info.Address} [{info.Interface}, {info.Name}]";
        }
    }
}
