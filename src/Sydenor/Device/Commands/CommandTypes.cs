/*
 * Command vocabulary for devices: a CommandType bit set names what a device can do,
 * CommandResponseCode classifies an outcome, and CommandAction receives the response status along
 * with an untyped data object that the handler must cast.
 */
using System;

namespace Sydenor.Backend.Device.Commands
{
    public delegate void CommandAction(CommandResponseStatus responseStatus, object responseData);

    /// <summary>
    /// Starts at 1, so a zeroed CommandResponseCode matches no member.
    /// </summary>
    public enum CommandResponseCode
    {
        Success = 1,
        NotSupported = 2,
        InvalidParameter = 3,
        OperationFailed = 4,
        UnexpectedResult = 5,
        TypeMismatch = 6,
        Expired = 7
    }

    /// <summary>
    /// Backed by long because the bits reach 2^60, and GetPnPId at 2^31 already exceeds the int
    /// range. The last three members are unions: CyclingDevice is 1+2+4+8+1073741824 = 1073741839,
    /// so HasFlag(CyclingDevice) needs all five bits, while (value &amp; CyclingDevice) != 0 is
    /// true if any one of them is set.
    /// </summary>
    [Flags]
    public enum CommandType : long
    {
        None = 0L,
        SetTargetPower = 1L,
        SetSimParameters = 2L,
        SetTargetGear = 4L,
        GetCurrentGear = 8L,
        GetResistanceControlType = 16L,
        SetResistanceControlType = 32L,
        SupportGearing = 64L,
        SetCircumference = 128L,
        SetSystemWeight = 256L,
        SetTargetInclination = 512L,
        GetAutoZeroSupport = 1024L,
        GetAutoZero = 2048L,
        SetAutoZero = 4096L,
        SetManualZeroSupport = 8192L,
        SetManualZero = 16384L,
        RequestCrankLength = 32768L,
        SetCrankLength = 65536L,
        WarmupRollDownCalibration = 131072L,
        StartRollDownCalibration = 262144L,
        StopRollDownCalibration = 524288L,
        GetRollDownCalibrationStatus = 1048576L,
        GetRollDownCalibrationParameters = 2097152L,
        GetRollDownCalibrationType = 4194304L,
        GetBatteryLevel = 1073741824L,
        GetPnPId = 2147483648L,
        GetSensorLocation = 549755813888L,
        GetSupportedSensorLocations = 1099511627776L,
        RequestFtmsControl = 1125899906842624L,
        StartTraining = 2251799813685248L,
        PauseTraining = 4503599627370496L,
        ResumeTraining = 9007199254740992L,
        StopTraining = 18014398509481984L,
        RequestAntPage = 1152921504606846976L,
        CyclingDevice = SetTargetPower | SetSimParameters | SetTargetGear | GetCurrentGear | GetBatteryLevel,
        RunningDevice = SetSimParameters | GetBatteryLevel,
        TrainingController = StartTraining | PauseTraining | ResumeTraining | StopTraining
    }
}
