/*
 * Gives the display name for a subscription type: the enum name, except None, which shows as Free.
 */
namespace Sydenor.Backend.User.Subscription
{
    public static class UserSubscriptionTypeExtensions
    {
        public static string ToHumanString(this UserSubscriptionType thiz)
        {
            if (thiz != UserSubscriptionType.None) return thiz.ToString();
            return "Free";
        }
    }
}
