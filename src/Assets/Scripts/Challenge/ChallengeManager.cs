/*
 * Caches a user's challenge list: CacheSyncOne gets the stored list from ChallengeDao, an API
 * loader and a sync span. A non-null API result has finished challenges the user did not complete
 * removed, is saved, and is published as a ChallengesRefreshedMessage on the event aggregator.
 * Registering for a challenge and clearing cached data both mark the cache expired.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Challenge
{
    public class ChallengeManager : IChallengeManager, ICachedData
    {
        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Static readonly, so the flag is read once at type initialization and later changes to it
        /// have no effect on the span.
        /// </summary>
        private static readonly TimeSpan SyncSpan =
            AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromHours(2);
        private readonly IEventAggregator messenger;

        private readonly ChallengeDao dao;
        private readonly int userId;

        private CacheSyncOne<IReadOnlyList<ChallengeData>> cacheSync;

        public ChallengeManager(int userId)
        {
            this.userId = userId;
            this.messenger = IoC.Get<IEventAggregator>();
            this.dao = new ChallengeDao(userId);

            this.cacheSync = new CacheSyncOne<IReadOnlyList<ChallengeData>>(
                this.dao.LoadChallenges,
                this.GetChallengesFromApi,
                SyncSpan);
        }

        public void ClearCachedData()
        {
            this.dao.RemoveAll();
            this.cacheSync.SetExpired();
        }

        #region challenge

        public IReadOnlyList<ChallengeData> GetChallenges()
        {
            return this.cacheSync.Get();
        }

        public Task<IReadOnlyList<ChallengeData>> GetFreshChallengesAsync()
        {
            return this.cacheSync.GetFreshAsync();
        }

        public async Task Register(int id)
        {
            // If the request throws, the exception propagates before SetExpired, so the cache
            // keeps its current state.
            await new ApiOperationChallengeRegister(id).SendAsync();
            this.cacheSync.SetExpired();
        }

        #endregion

        private async Task<IReadOnlyList<ChallengeData>> GetChallengesFromApi()
        {
            var challenges = await new ApiOperationChallengeList().SendAsync(false).ConfigureAwait(false);

            if (challenges != null)
            {
                // Filtering happens in place, so both the stored list and the published list
                // exclude the removed entries.
                this.FilterChallenges(challenges);

                this.dao.SaveChallenges(challenges);

                // Unlike the category manager, a null result publishes nothing.
                this.messenger.PublishOnCurrentThread(new ChallengesRefreshedMessage(challenges));
            }

            return challenges;
        }

        private void FilterChallenges(List<ChallengeData> challenges)
        {
            // Planned and actual challenges stay, and finished ones stay only when completed.
            challenges.RemoveAll(c => c.Status == ChallengeStatus.Finished && !c.IsCompleted);
        }
    }
}
