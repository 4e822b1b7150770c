/*
 * Lifecycle states of a device adapter, each with an explicit numeric value.
 */
namespace Sydenor.Backend.Device
{
    public enum DeviceAdapterState
    {
        Unknown = 0,
        Unavailable = 1,
        NotReady = 2,
        Off = 3,
        On = 4,
        Disposed = 5
    }
}
