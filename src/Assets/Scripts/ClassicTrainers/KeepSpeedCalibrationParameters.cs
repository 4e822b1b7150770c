/*
 * Immutable value types for keep-speed calibration: the speed window and hold time it checks, and
 * a wrapper around a calibration status.
 */
using System;

namespace Sydenor.Backend.Device.Calibration
{
    public struct KeepSpeedCalibrationParameters
    {
        /// <summary>
        /// Both bounds are inclusive: KeepSpeedCalibrationController accepts a speed only when
        /// RequiredSpeedMin &lt;= value &lt;= RequiredSpeedMax, and a default instance has both
        /// bounds at 0.
        /// </summary>
        public double RequiredSpeedMin { get; }
        public double RequiredSpeedMax { get; }
        /// <summary>
        /// How long the speed must stay inside the window, with no break, before the status leaves
        /// WarmUp.
        /// </summary>
        public TimeSpan RequiredTime { get; }

        public KeepSpeedCalibrationParameters(double requiredSpeedMin,
                                              double requiredSpeedMax, 
                                              TimeSpan requiredTime)
        {
            RequiredSpeedMin = requiredSpeedMin;
            RequiredSpeedMax = requiredSpeedMax;
            RequiredTime = requiredTime;
        }
    }

    public struct KeepSpeedCalibrationStatus
    {
        public RollDownCalibrationStatus Status;
        public KeepSpeedCalibrationStatus(RollDownCalibrationStatus status) { Status = status; }
    }
}
