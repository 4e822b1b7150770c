/*
 * Keep-speed calibration: while the status is WarmUp, each one-second timer tick checks the
 * device's speed sample against the Parameters window. Once the speed has stayed inside that
 * window for RequiredTime, the status moves to Initializing. A missing, invalid or out-of-window
 * sample clears the stored start time and restarts the hold, and any status other than WarmUp
 * makes the tick do nothing.
 */
using System;
using System.Threading;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Calibration
{
    public class KeepSpeedCalibrationController : BaseCalibrationController
    {
        public KeepSpeedCalibrationController(BaseDevice device) :
            base(device, RollDownCalibrationType.KeepSpeed)
        {
        }

        protected override void TimerCallback(object state)
        {
            if (this.Status != RollDownCalibrationStatus.WarmUp)
                return;

            var sample = this.Device.CurrentValue(SydenorAttribute.Speed);

            if (sample != null && TrainingSampleValidator.IsValid(sample) &&
                sample.Value >= Parameters.RequiredSpeedMin && sample.Value <= Parameters.RequiredSpeedMax)
            {
                // The first in-range tick only records the start; a later tick changes the status
                // once the hold reaches RequiredTime. Example: with RequiredTime 5 s and speed in
                // range from 0 s, the start is stored at 0 s and the tick at 5 s sets
                // Initializing.
                if (timestamp == null)
                    timestamp = Clock.Now;
                else if (Clock.Now - timestamp >= Parameters.RequiredTime)
                    Status = RollDownCalibrationStatus.Initializing;
            }
            else
            {
                timestamp = null;
            }
        }
        
        public override bool StartCalibration()
        {
            return false;
        }

        public override bool StopCalibration()
        {
            return false;
        }

        public KeepSpeedCalibrationParameters Parameters { get; private set; }

        /// <summary>
        /// Remaining hold time, clamped at zero; with no run in progress it reports the full
        /// RequiredTime. Example: RequiredTime 10 s with 4 s held gives 6 s.
        /// </summary>
        public TimeSpan TimeToFinishKeepSpeed
        {
            get
            {
                if (timestamp is TimeSpan ts)
                {
                    var toFinish = Parameters.RequiredTime - (Clock.Now - ts);

                    return toFinish > TimeSpan.Zero ? toFinish : TimeSpan.Zero;
                }
                else
                {
                    return Parameters.RequiredTime;
                }
            }
        }

        /// <summary>
        /// Clock time of the first tick in the current unbroken in-range run; null when no run is
        /// active.
        /// </summary>
        private TimeSpan? timestamp;
    }
}
