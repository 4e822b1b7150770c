/*
 * Takes a snapshot of the user id, analytics tier and remaining time from UserData at
 * construction. RemainingTime comes from the trial for Trial and from the subscription for
 * Premium. It stays 0 for Free.
 */
using Sydenor.Backend.User;

namespace Sydenor.Backend.Analytics.GoogleAnalytic
{
    public class GaUserProperties
    {
        public int UserId { get; }
        public GaSubscriptionType SubscriptionType { get; }
        public int RemainingTime { get; }

        public GaUserProperties(UserData data) {
            UserId = data.Id;
            SubscriptionType = GaSubscriptionTypeExtension.FromUserData(data);

            switch (SubscriptionType) {
                case GaSubscriptionType.Trial:
                    RemainingTime = data.Subscription.Trial.RemainingTime;
                    break;
                case GaSubscriptionType.Premium:
                    RemainingTime = data.Subscription.RemainingTime;
                    break;
            }
        }
    }
}
