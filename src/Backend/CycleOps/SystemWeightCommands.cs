namespace Sydenor.Backend.Device.Ble.CycleOps
{
    /// <summary>
    /// Request op codes of the CycleOps FTMS system weight characteristic, echoed in byte [1] of its response.
    /// </summary>
    public enum SystemWeightCommands : byte
    {
        SetSystemWeight = 0x01,
        GetSystemWeight = 0x02
    }
}
