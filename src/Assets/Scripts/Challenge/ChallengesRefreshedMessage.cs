/*
 * Carries a challenge list to subscribers; ChallengeManager publishes it with the filtered list it
 * has just stored.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Challenge
{
    public class ChallengesRefreshedMessage
    {
        public readonly IReadOnlyList<ChallengeData> Challenges;

        public ChallengesRefreshedMessage(IReadOnlyList<ChallengeData> challenges)
        {
            this.Challenges = challenges;
        }
    }
}
