namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Calibration id (byte 1) of the bicycle power calibration page 0x01.
    /// </summary>
    public enum CalibrationPageId : byte
    {
        CtfPowerSensorDefinedMessage0X10 = 0x10,
    }
}
