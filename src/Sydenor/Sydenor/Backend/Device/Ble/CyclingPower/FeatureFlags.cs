/*
 * Bit flags tested against a uint feature value. Each member is a single bit: 4096 is bit 12. So
 * several flags can combine in one value.
 */
using System;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    // Reference: https://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.characteristic.cycling_power_feature.xml

    [Flags]
    public enum FeatureFlags : uint
    {
        PedalPowerBalanceSupported = 1u,
        WheelRevolutionDataSupported = 4u,
        CrankRevolutionDataSupported = 8u,
        CrankLengthAdjustmentSupported = 4096u
    }
}
