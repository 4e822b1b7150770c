namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Fitness Machine Control Point (0x2AD9) op codes.
    /// </summary>
    public enum ControlPointOpCode : byte
    {
        RequestControl = 0x00,
        TargetPower = 0x05,
        StartOrResume = 0x07,
        IndoorBikeSimulationParameter = 0x11,
        WheelCircumference = 0x12,
        SpinDown = 0x13,
        ResponseOpCode = 0x80
    }
}
