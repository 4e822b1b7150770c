/*
 * Decides from stored subscription data whether a user's access is limited and why, and maps each
 * reason to a localized message. Remaining trial and subscription times are reduced by the time
 * elapsed since the last server update, so access runs out even while offline without a new fetch.
 * GetLimitedAccessType checks the reasons in a fixed priority order. The HasTrial and
 * HasSubscription overloads also report, through an out flag, whether a timed grant existed but
 * ran out.
 */
using System;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.User.Subscription
{
    public static class UserSubscriptionHelper
    {
        /// <summary>
        /// Compared against elapsed time in seconds, via TotalSeconds.
        /// </summary>
        private static readonly TimeSpan MaximumOfflineTime = TimeSpan.FromDays(14);
        
        public static LimitedAccessType GetLimitedAccessType(UserSubscriptionData subscription)
        {
            // Being offline too long overrides every other reason, even a valid subscription.
            // While LastServerUpdate is 0 the offline time is 0, so this check cannot trigger
            // before the first server update.
            if (GetOfflineTime(subscription) > MaximumOfflineTime.TotalSeconds)
            {
                return LimitedAccessType.Offline;
            }
            if (!subscription.DeviceAllowed)
            {
                return LimitedAccessType.DeviceNotAllowed;
            }
            // Checked before HasTrial, which would otherwise treat VerifyEmail as an active trial
            // and return None.
            if (subscription.Trial.Type == UserTrialType.VerifyEmail)
            {
                return LimitedAccessType.VerifyEmail;
            }
            if (HasTrial(subscription))
            {
                return LimitedAccessType.None;
            }
            if (HasSubscription(subscription, out var hasExpiredSubscription))
            {
                return LimitedAccessType.None;
            }

            // The expired flag is true only for a Standard or Premium subscription with no time
            // left. Every other case without access, including having neither a trial nor a
            // subscription, reports TrialExpired.
            return hasExpiredSubscription
                ? LimitedAccessType.SubscriptionExpired
                : LimitedAccessType.TrialExpired;
        }

        public static string GetLimitedAccessMessage(LimitedAccessType limitedAccessType)
        {
            switch (limitedAccessType)
            {
                case LimitedAccessType.VerifyEmail:
                    return I18n.Dashboard.Get("subscriptionLimitedAccessVerifyEmailMessage");
                case LimitedAccessType.TrialExpired:
                case LimitedAccessType.SubscriptionExpired:
                    return I18n.Dashboard.Get("subscriptionLimitedAccessExpiredMessage");
                case LimitedAccessType.DeviceNotAllowed:
                    return I18n.Dashboard.Get("subscriptionLimitedAccessDeviceNotAllowedMessage");
                case LimitedAccessType.Offline:
                    return I18n.Dashboard.Get("subscriptionLimitedAccessOfflineMessage");
            }

            // None, and any value not listed above, yields null. Callers must handle the case of
            // no message.
            return null;
        }

        public static bool HasTrial(UserSubscriptionData subscription)
        {
            return HasTrial(subscription, out _);
        }
        
        public static bool HasTrial(UserSubscriptionData subscription, out bool expired)
        {
            var trial = subscription.Trial;
            // These trial types carry no time limit and never expire.
            if (trial.Type == UserTrialType.FirstRide || trial.Type == UserTrialType.VerifyEmail)
            {
                expired = false;
                return true;
            }
            
            if (trial.Type == UserTrialType.Trial || trial.Type == UserTrialType.TrialDevice)
            {
                // Example: a RemainingTime of 3600 with 1000 elapsed leaves 2600, so the trial is
                // active. With 4000 elapsed, Math.Max clamps the result to 0 and the trial counts
                // as expired.
                expired = GetRemainingTrialTime(subscription) <= 0;
                return !expired;
            }

            // For None or any other type, there is no trial and nothing has expired.
            expired = false;
            return false;
        }
        
        public static bool HasSubscription(UserSubscriptionData subscription)
        {
            return HasSubscription(subscription, out _);
        }

        public static bool HasSubscription(UserSubscriptionData subscription, out bool expired)
        {
            if (subscription.Type == UserSubscriptionType.Standard || subscription.Type == UserSubscriptionType.Premium)
            {
                // Uses the same countdown as trials, but applied to the top-level RemainingTime.
                expired = GetRemainingSubscriptionTime(subscription) <= 0;
                return !expired;
            }

            expired = false;
            return false;
        }

        private static double GetOfflineTime(UserSubscriptionData subscription)
        {
            return GetElapsedTimeSinceLastSubscritionUpdate(subscription);
        }

        private static double GetRemainingTrialTime(UserSubscriptionData subscription)
        {
            var elapsedTime = GetElapsedTimeSinceLastSubscritionUpdate(subscription);
            return Math.Max(0, subscription.Trial.RemainingTime - elapsedTime);
        }

        private static double GetRemainingSubscriptionTime(UserSubscriptionData subscription)
        {
            var elapsedTime = GetElapsedTimeSinceLastSubscritionUpdate(subscription);
            return Math.Max(0, subscription.RemainingTime - elapsedTime);
        }

        private static double GetElapsedTimeSinceLastSubscritionUpdate(UserSubscriptionData subscription)
        {
            // Without a recorded server update the elapsed time is 0, so the stored remaining
            // times are taken at face value.
            return subscription.LastServerUpdate <= 0 ? 0 : DateTimeUtils.UnixTime - subscription.LastServerUpdate;
        }
    }
}
