/*
 * Bicycle power page numbers as sent in byte 0; ParsePageType casts that byte to this type and
 * BikePowerPageFactory switches on it.
 */
namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// ANT+ Bicycle Power data pages.
    /// </summary>
    public enum BikePowerPage : byte
    {
        Calibration0x01 = 0x01,
        PowerOnly0x10 = 0x10,
        WheelTorque0x11 = 0x11,
        CrankTorque0x12 = 0x12,
        CtfMainData0x20 = 0x20,
        ManufacturerIdentification0x50 = 0x50,
        ProductInformation0x51 = 0x51,
    }
}
