namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// State of the platform Bluetooth LE manager.
    /// </summary>
    public enum BleState
    {
        Unknown = 0,
        Reseting = 1,
        Unavailable = 2,
        Unauthorize = 3,
        Off = 4,
        On = 5
    }
}
