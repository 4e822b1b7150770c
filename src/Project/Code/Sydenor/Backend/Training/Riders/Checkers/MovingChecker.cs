using System;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User.Settings;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Riders.Checkers
{
    /// <summary>
    /// Tells from the device samples whether the rider is moving (pedals, produces power or runs), and whether
    /// the rider has not moved for a long time.
    /// </summary>
    public class MovingChecker
    {
        /// <summary>
        /// How long the rider must stand still to be not moving any more.
        /// </summary>
        private static readonly TimeSpan StopDelay = TimeSpan.FromSeconds(3);

        private static readonly TimeSpan DefaultLongInactivity = TimeSpan.FromMinutes(10);

        private readonly IRider rider;
        private readonly DeviceSetManager deviceSetManager;
        private readonly TimeSpan longInactivity;

        private TimeSpan lastMovingTimestamp;

        /// <summary>
        /// Called with the new value when <see cref="IsMoving"/> changes.
        /// </summary>
        public Action<bool> MovingChangedAction { get; set; }

        public bool IsMoving { get; private set; }

        /// <summary>
        /// The rider has not moved for the long inactivity time span (never when that time span is zero).
        /// </summary>
        public bool IsLongInactive => longInactivity > TimeSpan.Zero && Clock.Since(lastMovingTimestamp) > longInactivity;

        public MovingChecker(IRider rider, DeviceSetManager deviceSetManager)
            : this(rider, deviceSetManager, DefaultLongInactivity)
        {
        }

        /// <param name="longInactivity">Time without moving after which the rider is long inactive, zero for never.</param>
        public MovingChecker(IRider rider, DeviceSetManager deviceSetManager, TimeSpan longInactivity)
        {
            this.rider = rider;
            this.deviceSetManager = deviceSetManager;
            this.longInactivity = longInactivity;
            lastMovingTimestamp = Clock.Now;
        }

        public void CheckMoving()
        {
            if (HasMotion())
            {
                lastMovingTimestamp = Clock.Now;
                SetMoving(true);
            }
            else if (Clock.Since(lastMovingTimestamp) > StopDelay)
            {
                SetMoving(false);
            }
        }

        private bool HasMotion()
        {
            if (rider.Sport == SportProfile.Running)
            {
                return GetValue(SydenorAttribute.Speed) > 0;
            }

            return GetValue(SydenorAttribute.Power) > 0 || GetValue(SydenorAttribute.Cadence) > 0 ||
                   GetValue(SydenorAttribute.Speed) > 0;
        }

        private double GetValue(SydenorAttribute attribute)
        {
            var sample = deviceSetManager.DeviceSet?.CurrentValue(attribute);
            return sample != null && TrainingSampleValidator.IsValid(sample) ? sample.Value : 0;
        }

        private void SetMoving(bool moving)
        {
            if (IsMoving == moving)
            {
                return;
            }

            IsMoving = moving;
            MovingChangedAction?.Invoke(moving);
        }
    }
}
