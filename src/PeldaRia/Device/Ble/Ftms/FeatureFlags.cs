using System;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Fitness Machine Features field of the Fitness Machine Feature characteristic (0x2ACC).
    /// </summary>
    [Flags]
    public enum FeatureFlags : uint
    {
        Cadence = 2u,
        HeartRate = 1024u,
        Power = 16384u
    }
}
