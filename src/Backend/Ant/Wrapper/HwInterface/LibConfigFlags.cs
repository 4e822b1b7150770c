using System;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// Flags byte of the flagged extended data messages (set by Lib Config 0x6E).
    /// </summary>
    [Flags]
    public enum LibConfigFlags : byte
    {
        MESG_OUT_INC_RSSI_0x40 = 0x40,
        MESG_OUT_INC_DEVICE_ID_0x80 = 0x80
    }
}
