namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance
{
    /// <summary>
    /// SDM status byte (byte 7 of pages 2, 3), bits 4-5: battery status.
    /// </summary>
    public enum SdmBatteryStatus
    {
        New = 0,
        Good = 1,
        OK = 2,
        Low = 3,
    }
}
