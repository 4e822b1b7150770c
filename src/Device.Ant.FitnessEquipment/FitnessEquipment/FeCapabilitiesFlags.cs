using System;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Capabilities bit field of the FE capabilities page 0x36 (byte 7).
    /// </summary>
    [Flags]
    public enum FeCapabilitiesFlags : byte
    {
        TargetPowerSupport = 0x02,
        SimulationModeSupport = 0x04,
    }
}
