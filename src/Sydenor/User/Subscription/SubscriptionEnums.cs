/*
 * Subscription codes: why access is limited, the subscription tier, and the trial kind, each with
 * None as 0 for the default.
 */
namespace Sydenor.Backend.User.Subscription
{
    public enum LimitedAccessType
    {
        None = 0,
        VerifyEmail = 1,
        TrialExpired = 2,
        SubscriptionExpired = 3,
        DeviceNotAllowed = 4,
        Offline = 5
    }

    public enum UserSubscriptionType
    {
        None = 0,
        Standard = 1,
        Premium = 2
    }

    public enum UserTrialType
    {
        None = 0,
        FirstRide = 1,
        VerifyEmail = 2,
        Trial = 3,
        TrialDevice = 4
    }
}
