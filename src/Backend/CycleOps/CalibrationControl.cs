namespace Sydenor.Backend.Device.Ble.CycleOps
{
    /// <summary>
    /// Step of the roll down calibration, sent with <see cref="CycleOpsControlPointOpCode.RollDownCalibration"/>.
    /// </summary>
    public enum CalibrationControl : byte
    {
        Conditioning = 0x00,
        ActiveStart = 0x01,
        Cancel = 0x02
    }
}
