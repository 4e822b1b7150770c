/*
 * Base for calibration controllers that poll a device once per second. The constructor rejects a
 * null device and starts a timer whose ticks go to the subclass's TimerCallback. Subclasses move
 * Status through its states, and IsInProgress reads that status. Dispose shuts the timer down
 * before asking the subclass to stop calibrating.
 */
#nullable enable
using System;
using System.Threading;
using AiUnity.Common.Log;
using Sydenor.Backend.Device.Ant;

namespace Sydenor.Backend.Device.Calibration
{
    public abstract class BaseCalibrationController
    {
        /// <summary>
        /// Thread-pool timer that drives TimerCallback; it is created in the constructor and
        /// disposed in Dispose.
        /// </summary>
        readonly Timer timer;

        protected BaseCalibrationController(BaseDevice device, RollDownCalibrationType type)
        {
            if (device == null)
                throw new ArgumentException("Device can not be null");
            
            // A due time of zero makes the first tick fire at once, then once per second, and each
            // tick runs on a thread pool thread rather than the caller's thread.
            timer = new Timer(TimerCallback, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
            Device = device;
            Type = type;
        }

        public virtual void Dispose()
        {
            timer.Dispose();
            // Disposing the timer first stops further ticks from being scheduled before
            // StopCalibration runs, though a tick already queued may still execute.
            StopCalibration();
        }

        public BaseDevice Device { get; }
        public RollDownCalibrationStatus Status { get; protected set; } = RollDownCalibrationStatus.NotCalibrated;
        public RollDownCalibrationType Type { get; }

        public double CalibrationSpeed => Device.CurrentValue(SydenorAttribute.Speed)!.Value;

        protected abstract void TimerCallback(object? state);
        public abstract bool StartCalibration();
        public abstract bool StopCalibration();

        /// <summary>
        /// True only for WarmUp, Initializing and InProgress; NotCalibrated and every other status
        /// give false.
        /// </summary>
        public bool IsInProgress => 
            Status == RollDownCalibrationStatus.WarmUp ||
            Status == RollDownCalibrationStatus.Initializing ||
            Status == RollDownCalibrationStatus.InProgress;
    }
}
