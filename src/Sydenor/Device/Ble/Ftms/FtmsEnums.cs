/*
 * Flag and code tables for fitness machine data: which fields an indoor bike data record carries,
 * spin-down progress, status opcodes, and which target settings a machine supports.
 */
using System;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Thirteen single bits from 1 to 4096 with no zero member, so a flags value of 68, for
    /// example, reads as InstantPower (64) plus InstantCadence (4).
    /// </summary>
    [Flags]
    public enum IndoorBikeDataFlag
    {
        MoreData = 1,
        AverageSpeed = 2,
        InstantCadence = 4,
        AverageCadence = 8,
        TotalDistance = 16,
        ResistanceLevel = 32,
        InstantPower = 64,
        AveragePower = 128,
        ExpendedEnergy = 256,
        HeartRate = 512,
        MetabolicEquivalent = 1024,
        ElapsedTime = 2048,
        RemainingTime = 4096
    }

    /// <summary>
    /// Byte-backed so a raw status byte casts directly; values above 4 have no name.
    /// </summary>
    public enum SpinDownStatus : byte
    {
        _Reserved = 0,
        SpinDownRequested = 1,
        Success = 2,
        Error = 3,
        StopPedaling = 4
    }

    /// <summary>
    /// Byte-backed; the named codes run from 0 to 21 in order, then jump to 255 for
    /// ControlPermissionLost.
    /// </summary>
    public enum StatusOpCode : byte
    {
        _Reserved = 0,
        Reset = 1,
        StopOrPauseByUser = 2,
        StopBySafetyKey = 3,
        StartOrResumeByUser = 4,
        TargetSpeedChanged = 5,
        TargetInclineChanged = 6,
        TargetResistanceLevelChanged = 7,
        TargetPowerChanged = 8,
        TargetHeartRateChanged = 9,
        TargetExpendedEnergyChanged = 10,
        TargetNumberOfStepsChanged = 11,
        TargetNumberOfStridesChanged = 12,
        TargetDistanceChanged = 13,
        TargetTrainingTimeChanged = 14,
        TargetTimeIn2HeartRateZonesChanged = 15,
        TargetTimeIn3HeartRateZonesChanged = 16,
        TargetTimeIn5HeartRateZonesChanged = 17,
        IndoorBikeSimulationParametersChanged = 18,
        WheelCircumferenceChanged = 19,
        SpinDownStatus = 20,
        TargetCadenceChanged = 21,
        ControlPermissionLost = 255
    }

    /// <summary>
    /// Backed by uint with seventeen bits, from 1 up to Cadence at 65536, so a single setting is
    /// tested with a mask such as (value &amp; Power) != 0.
    /// </summary>
    [Flags]
    public enum TargetSettingsFlags : uint
    {
        Speed = 1u,
        Inclination = 2u,
        ResistanceLevel = 4u,
        Power = 8u,
        HearRate = 16u,
        ExpendedEnergy = 32u,
        StepNumber = 64u,
        StrideNumber = 128u,
        Distance = 256u,
        Time = 512u,
        TimeIn2HRZones = 1024u,
        TimeIn3HRZones = 2048u,
        TimeIn5HRZones = 4096u,
        BikeSimulationParams = 8192u,
        WheelCircumference = 16384u,
        SpinDown = 32768u,
        Cadence = 65536u
    }
}
