/*
 * Callback shapes and codes for a Bluetooth service: each delegate passes the BleService that
 * raised it, FixType marks device quirks as combinable bits, and ServiceState is Preparing, Ready
 * or Failed.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;

namespace Sydenor.Backend.Device.Ble.Service
{
    public delegate void CharacteristicChanged(BleService service, BaseCharacteristicValue value);

    public delegate void ServiceCapabilitiesUpdated(BleService service);

    public delegate void ServiceStateChanged(BleService service, ServiceState state);

    /// <summary>
    /// The bits are not contiguous (1 to 16, then 2048, 2097152 and 4194304), so test them with
    /// masks, not by numeric range.
    /// </summary>
    [Flags]
    public enum FixType
    {
        None = 0,
        WattbikeEndian = 1,
        EliteDiretoXMissingCrankRevolution = 2,
        EliteDiretoXMissingSecondByteFlagsData = 4,
        StrydMissingCrankRevolution = 8,
        V3BadCrankRevolutionData = 16,
        CyclingPowerFeature16BitResponse = 2048,
        FtmsFeature7ByteResponse = 2097152,
        WattbikeFeatureInconsistency = 4194304
    }

    public enum ServiceState
    {
        Preparing = 0,
        Ready = 1,
        Failed = 2
    }
}
