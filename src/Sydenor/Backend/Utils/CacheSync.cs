using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PeldaRia.Utils;

namespace Sydenor.Backend.Utils
{
    /// <summary>
    /// Synchronize data - store cache timestamp, prevent multiple downloads for one task, etc.
    /// </summary>
    public class CacheSync<TKey, TResult>
    {
        private readonly object sync = new object();
        private readonly Dictionary<TKey, DateTime> timeStamps = new Dictionary<TKey, DateTime>();
        private readonly Dictionary<TKey, Task<TResult>> runningTasks = new Dictionary<TKey, Task<TResult>>();

        private readonly Func<TKey, CancellationToken, Task<TResult>> fromApiAsync;
        private readonly Func<TKey, TResult> fromCache;
        private readonly TimeSpan interval;

        public CacheSync(Func<TKey, TResult> fromCache, Func<TKey, CancellationToken, Task<TResult>> fromApiAsync, TimeSpan interval)
        {
            this.fromCache = fromCache;
            this.fromApiAsync = fromApiAsync;
            this.interval = interval;
        }

        private static readonly DateTime Invalid = DateTime.MinValue;
        private static DateTime Now => DateTime.UtcNow;



        /// <summary>
        /// Refreshes data if it was not refreshed recently.
        /// </summary>
        /// <returns>Cached value or latest value</returns>
        public TResult Get(TKey key)
        {
            if (IsExpired(key))
            {
                RunTask(key, CancellationToken.None);
            }

            return fromCache(key);
        }

        public async Task<TResult> GetFreshAsync(TKey key, CancellationToken token)
        {
            if (IsExpired(key))
            {
                return await RunTask(key, token);
            }

            return fromCache(key);
        }

        /// <summary>
        /// Updates last refreshed value.
        /// </summary>
        public void SetFresh(TKey key)
        {
            lock (sync)
            {
                timeStamps[key] = Now;
            }
        }

        /// <summary>
        /// Sets given item as one which should be updated when possible.
        /// </summary>
        public void SetExpired(TKey key)
        {
            lock (sync)
            {
                timeStamps.Remove(key);
            }
        }

        /// <summary>
        /// Sets all items as ones which should be updated when possible.
        /// </summary>
        public void SetExpiredAll()
        {
            lock (sync)
            {
                timeStamps.Clear();
            }
        }

        /// <summary>
        /// Gets if the value was refreshed recently.
        /// </summary>
        /// <returns>True if value is expired.</returns>
        public bool IsExpired(TKey key)
        {
            lock (sync)
            {
                DateTime lastRefreshed = timeStamps.GetValueOrDefault(key, Invalid);
                return Now - lastRefreshed > interval;
            }
        }

        private Task<TResult> RunTask(TKey key, CancellationToken token)
        {
            lock (sync)
            {
                Task<TResult> running = runningTasks.GetValueOrDefault(key, null);
                if (running != null)
                {
                    return running;
                }
            }

            Task<TResult> task = fromApiAsync(key, token);
            lock (sync)
            {
                runningTasks[key] = task;
            }

            task.ContinueWith(t => TaskFinished(key, t), CancellationToken.None);
            return task;
        }

        private void TaskFinished(TKey key, Task<TResult> task)
        {
            lock (sync)
            {
                runningTasks.Remove(key);
                if (!TaskHasError(task))
                {
                    SetFresh(key);
                }
            }
        }

        private static bool TaskHasError(Task<TResult> task)
        {
            return task.IsCanceled || task.IsFaulted || Equals(task.Result, default(TResult));
        }
    }
}
