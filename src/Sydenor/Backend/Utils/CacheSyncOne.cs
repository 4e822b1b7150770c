using System;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Same as CacheSync, except only 1 item which is identified by a true.
    /// </summary>
    public class CacheSyncOne<TResult>
    {
        private const bool Key = true;
        private readonly CacheSync<bool, TResult> cacheSync;

        public CacheSyncOne(Func<TResult> fromCache, Func<Task<TResult>> fromApiAsync, TimeSpan interval)
        {
            cacheSync = new CacheSync<bool, TResult>(k => fromCache(), (k, token) => fromApiAsync(), interval);
        }

        /// <summary>
        /// Refreshes data if it was not refreshed recently.
        /// </summary>
        public TResult Get()
        {
            return cacheSync.Get(Key);
        }

        public Task<TResult> GetFreshAsync()
        {
            return cacheSync.GetFreshAsync(Key, CancellationToken.None);
        }

        /// <summary>
        /// Updates last refreshed value.
        /// </summary>
        public void SetFresh()
        {
            cacheSync.SetFresh(Key);
        }

        /// <summary>
        /// Expires item.
        /// </summary>
        public void SetExpired()
        {
            cacheSync.SetExpired(Key);
        }

        /// <summary>
        /// Gets if the value was refreshed recently.
        /// </summary>
        /// <returns>True if value is expired.</returns>
        public bool IsExpired()
        {
            return cacheSync.IsExpired(Key);
        }
    }
}
