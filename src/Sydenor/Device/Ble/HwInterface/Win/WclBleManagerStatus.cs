/*
 * Radio states for the Bluetooth manager, from missing hardware through radio on, with Unknown as
 * 4.
 */
namespace Sydenor.Backend.Device.Ble.HwInterface.Win
{
    internal enum WclBleManagerStatus
    {
        HardwareNotFound = 0,
        UnsupportedRadio = 1,
        RadioOff = 2,
        RadioOn = 3,
        Unknown = 4
    }
}
