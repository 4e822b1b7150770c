/*
 * Gives display names for trial types. Three types get readable labels, with TrialDevice shown as
 * Business Trial, and any other value falls back to its enum name.
 */
namespace Sydenor.Backend.User.Subscription
{
    public static class UserTrialTypeExtensions
    {
        public static string ToHumanString(this UserTrialType thiz)
        {
            switch (thiz)
            {
                case UserTrialType.FirstRide:
                    return "First Ride";
                case UserTrialType.VerifyEmail:
                    return "Verify Email";
                case UserTrialType.TrialDevice:
                    return "Business Trial";
                default:
                    return thiz.ToString();
            }
        }
    }
}
