/*
 * Roll-down calibration progress, from NotSupported and NotCalibrated through WarmUp, Initializing
 * and InProgress to Success or Failed, plus the two calibration styles, HitSpeed and KeepSpeed.
 */
namespace Sydenor.Backend.Device.Calibration
{
    public enum RollDownCalibrationStatus
    {
        NotSupported = 0,
        NotCalibrated = 1,
        WarmUp = 2,
        Initializing = 3,
        InProgress = 4,
        Success = 5,
        Failed = 6
    }

    public enum RollDownCalibrationType
    {
        HitSpeed = 0,
        KeepSpeed = 1
    }
}
