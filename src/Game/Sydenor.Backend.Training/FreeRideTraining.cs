/*
 * Runs a free ride session on top of BaseTraining: CreateActivity names and types the saved
 * activity, and UpdateResistanceCycling sets the trainer slope for the ErgoFriend activity types.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Training
{
    public abstract class FreeRideTraining : BaseTraining<FreeRideRider, IRider>
    {
        private const string DefaultActivityName = "Free Ride";
        private readonly string activityName;
        private readonly ActivityType activityType;

        protected FreeRideTraining(FreeRideRider rider, ActivityType type, string name) : base(rider)
        {
            activityType = type;
            activityName = name;
        }

        public override ActivityData CreateActivity()
        {
            var activity = base.CreateActivity();
            if (activity == null)
                return null;
            // A null name falls back to "Free Ride"; an empty string is kept as given.
            activity.Name = activityName ?? DefaultActivityName;
            activity.ActivityType = activityType;
            return activity;
        }

        protected override bool UpdateResistanceCycling(ResistanceController controller)
        {
            switch (activityType)
            {
                case ActivityType.Normal:
                    throw new NotImplementedException();

                // Both ErgoFriend types ask the controller for a target slope from the main
                // rider's physical model. The controller's result goes back to
                // BaseTraining.Update, which restarts its resistance throttle only when this is
                // true.
                case ActivityType.ErgoFriendAR:
                case ActivityType.ErgoFriendArDistance:
                {
                    var length = 0.01f;
                    var constantResistance = 0;
                    var constantResistanceFactor = 1f;
                    var useMaximumSlope = true;
                    return controller.SetTargetSlope(MainRider.PhysicalModel, length, constantResistance,
                                                     constantResistanceFactor, useMaximumSlope);
                }
            }
            // Any other type reports no change, so BaseTraining retries on its next Update.
            return false;
        }
    }
}
