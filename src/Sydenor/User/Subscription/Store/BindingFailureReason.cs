/*
 * Reasons a store subscription failed to bind; apart from Unspecified at 0, the codes run from
 * 4082 to 4089 with no gaps, so every number in that range has a member.
 */
namespace Sydenor.Backend.User.Subscription.Store
{
    public enum BindingFailureReason
    {
        Unspecified = 0,
        SubscriptionExpired = 4082,
        ReceiptIsEmpty = 4083,
        DeviceIgnored = 4084,
        UserHasSubscription = 4085,
        SubscriptionVerificationFailed = 4086,
        ErrorApiSubscriptionUserIsSoftDeleted = 4087,
        ErrorApiSubscriptionUserNotFound = 4088,
        SubscriptionVerificationFailed2 = 4089
    }
}
