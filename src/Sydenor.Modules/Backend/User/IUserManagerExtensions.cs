/*
 * Wraps ChangeSettingsIf for callers that always want the change applied: the action runs and the
 * predicate returns true.
 */
using System;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.User
{
    public static class IUserManagerExtensions
    {
        public static void ChangeSettings(this IUserManager thiz, Action<UserSettingsData> changeAction)
        {
            thiz.ChangeSettingsIf(s =>
            {
                changeAction(s);
                return true;
            });
        }
    }
}
