using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// Challenges offered to the logged user.
    /// </summary>
    public interface IChallengeManager
    {
        /// <summary>
        /// Returns the challenges synchronously, with no await; GetFreshChallengesAsync is the
        /// awaitable way to get the list.
        /// </summary>
        IReadOnlyList<ChallengeData> GetChallenges();

        Task<IReadOnlyList<ChallengeData>> GetFreshChallengesAsync();

        Task Register(int id);
    }
}
