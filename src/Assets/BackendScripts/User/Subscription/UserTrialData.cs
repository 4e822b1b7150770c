/*
 * Serializable trial state. RemainingTime is only counted down for the Trial and TrialDevice
 * types.
 */
using System;

namespace Sydenor.Backend.User.Subscription
{
    [Serializable]
    public class UserTrialData
    {
        public UserTrialType Type;
        public int RemainingTime;
    }
}
