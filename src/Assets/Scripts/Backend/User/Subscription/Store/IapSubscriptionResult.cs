/*
 * Result of a subscription purchase. Each factory sets exactly one field, so a result is a success
 * with a user id, a deferral, a store purchase failure or an API binding failure.
 */
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Store
{
    public class IapSubscriptionResult
    {
        public int SubscribedUserId { get; private set; }
        public bool PurchaseDeferred { get; private set; }
        public PurchaseFailureReason? PurchaseFailureReason { get; private set; }
        public BindingFailureReason? BindingFailureReason { get; private set; }

        /// <summary>
        /// Success needs a positive id, so CreateSuccess with zero or a negative id would read as
        /// not successful.
        /// </summary>
        public bool Success => SubscribedUserId > 0;
        /// <summary>
        /// True only for a store failure with UserCancelled; a binding failure never counts as
        /// cancelled.
        /// </summary>
        public bool Cancelled => PurchaseFailureReason?.Equals(UnityEngine.Purchasing.PurchaseFailureReason.UserCancelled) == true;

        public static IapSubscriptionResult CreateSuccess(int userId)
        {
            return new IapSubscriptionResult {SubscribedUserId = userId};
        }

        public static IapSubscriptionResult CreateDeferred()
        {
            return new IapSubscriptionResult {PurchaseDeferred = true};
        }

        public static IapSubscriptionResult CreateError(PurchaseFailureReason failReason)
        {
            return new IapSubscriptionResult {PurchaseFailureReason = failReason};
        }

        public static IapSubscriptionResult CreateError(BindingFailureReason failReason)
        {
            return new IapSubscriptionResult {BindingFailureReason = failReason};
        }
    }
}
