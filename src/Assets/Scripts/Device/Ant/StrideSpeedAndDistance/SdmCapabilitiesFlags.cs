using System;

namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance
{
    /// <summary>
    /// Capabilities bit field of SDM page 0x16 (byte 2): data the sensor is able to send.
    /// </summary>
    [Flags]
    public enum SdmCapabilitiesFlags : byte
    {
        Speed = 0x04,
        Cadence = 0x10,
    }
}
