/*
 * Carries the outcome of one App Store purchase and backend bind. Each factory sets exactly one
 * field, so a result is a success with a user id, a deferred purchase, a purchase failure or a
 * binding failure.
 */
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Store
{
    /// <summary>
    /// Contains result of app store purchasing and binding.
    /// On success - contains user id
    /// On failure - contains reason (purchase or bind reason)
    /// </summary>
    public class AppStoreSubscriptionResult
    {
        public int SubscribedUserId { get; private set; }
        public bool PurchaseDeferred { get; private set; }
        public PurchaseFailureReason? PurchaseFailureReason { get; private set; }
        public BindingFailureReason? BindingFailureReason { get; private set; }

        /// <summary>
        /// Success needs a positive id, so CreateSuccess(0) yields a result that is neither a
        /// success nor a failure, with both reasons null.
        /// </summary>
        public bool Success => SubscribedUserId > 0;

        /// <summary>
        /// Only the store's UserCancelled reason counts; binding failures never mark a result as
        /// cancelled.
        /// </summary>
        public bool Cancelled => PurchaseFailureReason.HasValue 
                                 && PurchaseFailureReason.Value == UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled;

        public static AppStoreSubscriptionResult CreateSuccess(int userId)
        {
            return new AppStoreSubscriptionResult {SubscribedUserId = userId};
        }
        
        public static AppStoreSubscriptionResult CreateDeferred()
        {
            return new AppStoreSubscriptionResult {PurchaseDeferred = true};
        }

        public static AppStoreSubscriptionResult CreateError(PurchaseFailureReason failReason)
        {
            return new AppStoreSubscriptionResult {PurchaseFailureReason = failReason};
        }
        
        public static AppStoreSubscriptionResult CreateError(BindingFailureReason failReason)
        {
            return new AppStoreSubscriptionResult {BindingFailureReason = failReason};
        }
    }
}
