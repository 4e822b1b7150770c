namespace Sydenor.Backend.Device.Ble.CycleOps
{
    /// <summary>
    /// Resistance control of the CycleOps trainer, sent with <see cref="CycleOpsControlPointOpCode.SetControlAndTarget"/>.
    /// </summary>
    public enum ControlType : byte
    {
        ManualPower = 0x01,
        ManualSlope = 0x02
    }
}
