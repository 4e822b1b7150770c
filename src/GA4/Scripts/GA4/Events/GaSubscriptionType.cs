/*
 * Maps a user's subscription to one of three analytics tiers. Premium or Standard subscriptions
 * report Premium. Otherwise a trial with positive remaining time reports Trial. Everything else
 * reports Free, including a null trial or a trial with zero time left.
 */
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;

namespace Sydenor.Backend.Analytics.GoogleAnalytic {
    public enum GaSubscriptionType {
        Free,
        Trial,
        Premium,
    }

    public static class GaSubscriptionTypeExtension {
        public static GaSubscriptionType FromUserData(UserData data) {
            if (data.Subscription.Type == UserSubscriptionType.Premium ||
                data.Subscription.Type == UserSubscriptionType.Standard) {
                return GaSubscriptionType.Premium;
            }
            if (data.Subscription.Trial != null && data.Subscription.Trial.RemainingTime > 0) {
                return GaSubscriptionType.Trial;
            }
            return GaSubscriptionType.Free;
        }
    }
}
