/*
 * Lifecycle states of a device connection, with fixed numeric values.
 */
namespace Sydenor.Backend.Device
{
    public enum DeviceConnectionStatus
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Failed = 3,
        Closed = 4,
        Released = 5
    }
}
