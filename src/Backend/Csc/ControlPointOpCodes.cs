namespace Sydenor.Backend.Device.Ble.Csc
{
    /// <summary>
    /// SC Control Point (0x2A55) op codes.
    /// </summary>
    public enum ControlPointOpCodes : byte
    {
        RequestSupportedSensorLocations = 4,
        ResponseCode = 16
    }
}
