namespace Sydenor.Backend.Device.Ble.CycleOps
{
    /// <summary>
    /// Op codes (int16) of the CycleOps control point; a response echoes the op code of its request.
    /// </summary>
    public enum CycleOpsControlPointOpCode : short
    {
        SetControlAndTarget = 0x0001,
        GetControlAndTarget = 0x0002,
        SetGear = 0x0003,
        GetCurrentGear = 0x0004,
        RollDownCalibration = 0x0005,
        GetCalibrationValue = 0x0006
    }
}
