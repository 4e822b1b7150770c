namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    /// <summary>
    /// Cycling Power Control Point (0x2A66) op codes.
    /// </summary>
    public enum ControlPointOpCodes : byte
    {
        RequestSupportedSensorLocations = 3,
        SetCrankLength = 4,
        RequestCrankLength = 5,
        ResponseCode = 32
    }
}
