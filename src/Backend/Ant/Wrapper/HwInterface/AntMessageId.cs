namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// ANT serial message ids (ANT Message Protocol and Usage, chapter 9.5).
    /// </summary>
    public enum AntMessageId : byte
    {
        ResponseEvent0X40 = 0x40,
        BroadcastData0X4E = 0x4E,
        AcknowledgedData0X4F = 0x4F,
        BurstData0X50 = 0x50,
        ExtBroadcastData0X5D = 0x5D,
        ExtAcknowledgedData0X5E = 0x5E,
        ExtBurstData0X5F = 0x5F
    }
}
