/*
 * Keeps the current user's feature flags, loading them from a per-user FeatureDao and refreshing
 * them from the API through CacheSyncOne every hour, or every minute when
 * AppConfig.AlwaysRefreshFromApi is set. SetUserId swaps the DAO, reloads the last known flags,
 * cancels any in-flight request and marks the cache expired. When a fetch returns a set with a
 * different hash, the set is saved and FeatureFlagsChangedMessage is published. Calls on a
 * disposed instance throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Mapbox.Directions;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.Feature {
    [UsedImplicitly]
    public class FeatureManager : IRefreshable, IDisposable {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan SyncSpan = AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromHours(1);

        public const int UserNotLoggedIn = -1;

        private readonly CacheSyncOne<IEnumerable<FeatureFlag>> cacheSync;

        private readonly IEventAggregator messenger;
        private readonly HttpRequestManager requestManager;
        private int userId;

        private FeatureDao dao;

        private CancellationTokenSource tokenSource;

        private volatile bool requestInProgress;
        
        /// <summary>
        /// Hash of lastFlags, compared with each fetched set to decide whether anything changed.
        /// </summary>
        private int lastFlagsHash;

        private SortedSet<FeatureFlag> lastFlags;


        private readonly ExpRetryCheck userRefreshCheck = new ExpRetryCheck(2, 7);
        

        public FeatureManager(IEventAggregator eventAggregator = null, HttpRequestManager requestManager = null) {

            messenger = eventAggregator ?? IoC.Get<IEventAggregator>();
            this.requestManager = requestManager ?? IoC.Get<HttpRequestManager>();

            // The loader lambda reads the dao field when it runs, so it follows later SetUserId
            // calls.
            cacheSync = new CacheSyncOne<IEnumerable<FeatureFlag>>(() => dao.LoadFlags(), GetFeaturesFromApi, SyncSpan);
            
            // userId starts at 0, so this call passes SetUserId's equality guard and initializes
            // dao, lastFlags and the token source.
            SetUserId(UserNotLoggedIn);
        }

        public void Dispose() {
            if (IsDisposed) {
                return;
            }
            DisposeToken();
            IsDisposed = true;
        }

        /// <summary>
        /// Skips the fetch while one is running, while the cache is not expired, or when the retry
        /// check refuses. The retry check is reset only when a non-null result arrives.
        /// </summary>
        async Task IRefreshable.RefreshAsync() {
            CheckDisposed();

            if (requestInProgress) {
                return;
            }

            if (!cacheSync.IsExpired()) {
                return;
            }

            if (!userRefreshCheck.CheckRetry()) {
                return;
            }

            if (await cacheSync.GetFreshAsync() != null) {
                userRefreshCheck.Reset();
            }
        }

        public bool IsDisposed { get; private set; }

        public IEnumerable<FeatureFlag> GetFlags() {
            CheckDisposed();
            return cacheSync.Get();
        }
        
        /// <summary>
        /// Setting the same id again does nothing. A request started for the previous user is
        /// cancelled through its token. The cache is marked expired and the retry check is reset,
        /// so the previous user's state does not hold back the next refresh.
        /// </summary>
        public void SetUserId(int userId) {
            CheckDisposed();

            if (this.userId == userId) {
                return;
            }

            this.userId = userId;
            dao = new FeatureDao(userId);

            if (userId == UserNotLoggedIn) {
                lastFlags = new SortedSet<FeatureFlag>(dao.LoadFlags());
                lastFlagsHash = lastFlags.GetEnumerableHashCode();
            } else {
                lastFlags = new SortedSet<FeatureFlag>(dao.LoadFlags());
                lastFlagsHash = lastFlags.GetEnumerableHashCode();
            }

            DisposeToken();
            tokenSource = new CancellationTokenSource();
            
            cacheSync.SetExpired();
            userRefreshCheck.Reset();
            
            log.Info($"UserId: {userId}; FeatureFlags: {string.Join(",", lastFlags)}");
        }
        
        private async Task<IEnumerable<FeatureFlag>> GetFeaturesFromApi() {
            requestInProgress = true;
            var result = await DoGetFeaturesFromApi().ConfigureAwait(continueOnCapturedContext: false);
            requestInProgress = false;
            return result;
        }

        /// <summary>
        /// Any exception from the request yields null, including cancellation after a user switch.
        /// </summary>
        private async Task<IEnumerable<FeatureFlag>> DoGetFeaturesFromApi() {
            
            var localDao = dao;
            
            SortedSet<FeatureFlag> freshFlags;
            try {
                freshFlags = await new FeatureApiGatewayOperation(userId, tokenSource.Token).SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(continueOnCapturedContext: false);
            } catch (Exception) {
                return null;
            }

            // If the user changed during the await, the result is saved to the old user's DAO;
            // lastFlags is not updated and no message is sent.
            if (localDao != dao) {
                localDao.SaveFlags(freshFlags);
                return freshFlags;
            }

            var newHash = freshFlags.GetEnumerableHashCode();
            // An unchanged hash means no save and no message.
            if (lastFlagsHash == newHash) {
                return freshFlags;
            }

            log.Info($"UserId: {userId}; FeatureFlags: {string.Join(",", freshFlags)}");
            dao.SaveFlags(freshFlags);

            // Copies are published so subscribers never hold the manager's own sets.
            messenger.PublishOnCurrentThread(new FeatureFlagsChangedMessage(new SortedSet<FeatureFlag>(lastFlags), new SortedSet<FeatureFlag>(freshFlags)));
            
            lastFlagsHash = newHash;
            lastFlags = freshFlags;

            return freshFlags;
        }

        /// <summary>
        /// Cancels before disposing so any request still using the token stops. Once the field is
        /// null, later calls return at once.
        /// </summary>
        private void DisposeToken() {
            if (tokenSource == null) {
                return;
            }
            tokenSource.Cancel();
            tokenSource.Dispose();
            tokenSource = null;
        }

        private void CheckDisposed() {
            if (IsDisposed) {
                throw new ObjectDisposedException(nameof(FeatureManager));
            }
        }
    }
}
