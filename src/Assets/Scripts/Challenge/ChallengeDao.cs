/*
 * Saves and loads one user's challenge list as JSON under a per-user key that, unlike the category
 * stores, has no type part.
 */
using System.Collections.Generic;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Api;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Challenge
{
    public class ChallengeDao : BaseDao
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly int userId;


        public ChallengeDao(int userId) : base(null)
        {
            this.userId = userId;
        }

        public List<ChallengeData> LoadChallenges()
        {
            // A missing entry yields a new empty list on each call, so callers may modify it.
            return storage.LoadJson<List<ChallengeData>>(this.GetChallengesKey()) ??
                   new List<ChallengeData>(0);

        }

        public void SaveChallenges(IList<ChallengeData> challenges)
        {
            storage.SaveJson(this.GetChallengesKey(), challenges);
        }

        public override void RemoveAll()
        {
            // Deletes only this user's challenge entry.
            storage.Delete(this.GetChallengesKey());
        }

        private string GetChallengesKey()
        {
            return StorageManager.CreateUserKey(userId, "challenges");
        }

    }
}
