namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    /// <summary>
    /// CTF defined calibration message id (byte 2 of the calibration page with id 0x10).
    /// </summary>
    public enum CtfCalibrationMessageId : byte
    {
        Offset0X01 = 0x01,
    }
}
