/*
 * Flags from the first two bytes of a cycling power measurement. MeasurementValue reads them to
 * decide which optional fields follow, and in what order.
 */
using System;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    // Reference: https://www.bluetooth.com/specifications/gatt/viewer?attributeXmlFile=org.bluetooth.characteristic.cycling_power_measurement.xml

    [Flags]
    public enum MeasurementFlags : ushort
    {
        PedalPowerBalancePresent = 1,
        PedalPowerBalanceReferenceLeft = 2,
        AccumulatedTorquePresent = 4,
        WheelRevolutionDataPresent = 16,
        CrankRevolutionDataPresent = 32
    }
}
