namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance
{
    /// <summary>
    /// SDM status byte (byte 7 of pages 2, 3), bits 6-7: location of the sensor.
    /// </summary>
    public enum SdmSensorLocation
    {
        Laces = 0,
        Midsole = 1,
        Other = 2,
        Ankle = 3,
    }
}
