/*
 * Serializable subscription state parsed from the server. RemainingTime is counted down by
 * UserSubscriptionHelper from LastServerUpdate.
 */
using System;

namespace Sydenor.Backend.User.Subscription
{
    [Serializable]
    public class UserSubscriptionData
    {
        public UserSubscriptionType Type;
        public int RemainingTime;
        public double LastServerUpdate;
        public bool DeviceAllowed = true;
        public UserTrialData Trial = new UserTrialData();
    }
}
