/*
 * Keeps two caches for a category-based feature: the category list and, per category id, the items
 * in it. Each pairs a DAO loader with an API refresh method inside CacheSyncOne or CacheSync,
 * using a one-day span for categories and one hour for items, or one minute for both when
 * AppConfig.AlwaysRefreshFromApi is set. An item refresh saves the fetched items under the
 * category, calls a subclass hook to publish a message, and then removes stored items by age and
 * by count. Subclasses provide the API operations and the two publish hooks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Logging;
using PeldaRia.Utils;
using AiUnity.NLog.Core;
using Sydenor.Backend.Api;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Category
{
    public abstract class CategoryItemsManager<T> : EventAggregatorSubscriber, ICachedData
        where T : CategoryItemDataBase, new()
    {
        /// <summary>
        /// Items whose LastRefreshed is more than 90 days before now are deleted by
        /// TryClearCachedData.
        /// </summary>
        protected static readonly TimeSpan CacheValidTimeSpan = TimeSpan.FromDays(90);
        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
        /// <summary>
        /// This span is read only once, in the constructor, so changing the flag later does not
        /// affect an existing instance.
        /// </summary>
        private static TimeSpan CategorySyncSpan => AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromDays(1);

        protected readonly CacheSyncOne<IReadOnlyList<CategoryData>> CategoryCacheSync;

        protected static TimeSpan DataSyncSpan => AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromHours(1);
        protected CategoryDao CategoryDao { get; }
        protected CategoryItemsDao<T> ItemsDao { get; }
        
        private CacheSync<int, IReadOnlyList<T>> CategoryItemsDataCacheSync { get; }
        /// <summary>
        /// Starts at DateTime.MinValue, so the first TryClearCachedData call always runs the sweep.
        /// </summary>
        protected DateTime NextCacheInvalidationCheck { get; private set; }
        /// <summary>
        /// Above this count, TryClearCachedData deletes the least recently refreshed items.
        /// </summary>
        protected int MaxNumberOfCachedItems { get; } = 100;

        protected CategoryItemsManager(CategoryDao categoryDao, CategoryItemsDao<T> itemsItemsDao) : base(null)
        {
            this.CategoryDao = categoryDao;
            this.ItemsDao = itemsItemsDao;

            this.CategoryCacheSync = new CacheSyncOne<IReadOnlyList<CategoryData>>(categoryDao.LoadCategories, this.RefreshCategories, CategorySyncSpan);

            this.CategoryItemsDataCacheSync = new CacheSync<int, IReadOnlyList<T>>(this.LoadCachedDataByCategory, this.RefreshCategorizedDataByCategoryId, DataSyncSpan);
        }

        protected abstract ApiOperation<IReadOnlyList<T>> GetCategoryItemsApiOperation(int categoryId);

        protected abstract ApiOperationGetCategories GetCategoriesApiOperation { get; }

        protected abstract void PublishMessageAfterRefreshCategories(IReadOnlyList<CategoryData> categories);
        protected abstract void PublishMessageAfterRefreshCategoriesByCategoryId(int categoryId, IReadOnlyList<T> itemsList);

        public IReadOnlyList<T> GetCategoryItems(int categoryId, out bool expired)
        {
            // Expiry is read before Get is called.
            expired = IsCategoryExpired(categoryId);
            return this.CategoryItemsDataCacheSync.Get(categoryId);
        }

        public void SetCategoryExpired(int categoryId)
        {
            this.CategoryItemsDataCacheSync.SetExpired(categoryId);
        }

        public bool IsCategoryExpired(int categoryId)
        {
            return this.CategoryItemsDataCacheSync.IsExpired(categoryId);
        }

        public virtual IReadOnlyList<CategoryData> GetCategories(out bool expired)
        {
            expired = AreCategoriesExpired();
            return this.CategoryCacheSync.Get();
        }

        public bool AreCategoriesExpired()
        {
            return this.CategoryCacheSync.IsExpired();
        }

        /// <summary>
        /// Removes both stores and marks both caches expired.
        /// </summary>
        public virtual void ClearCachedData()
        {
            this.CategoryDao.RemoveAll();
            this.ItemsDao.RemoveAll();
            this.CategoryCacheSync.SetExpired();
            this.CategoryItemsDataCacheSync.SetExpiredAll();
        }


        /// <summary>
        /// A null result is not saved, but it is still passed to the publish hook and returned.
        /// </summary>
        protected async Task<IReadOnlyList<CategoryData>> RefreshCategories()
        {
            var categories = await this.GetCategoriesApiOperation.SendAsync(false).ConfigureAwait(false);
            if (categories != null)
            {
                this.CategoryDao.SaveCategories(categories);
            }

            this.PublishMessageAfterRefreshCategories(categories);

            return categories;
        }

        /// <summary>
        /// Returns only the ids removed for age; items removed to meet the count limit are not
        /// listed.
        /// </summary>
        protected virtual List<int> TryClearCachedData(bool force = false)
        {
            List<int> removeIds = new List<int>(0);

            var now = DateTimeUtils.Now;
            // Unless forced, the sweep waits until the time set by the previous run.
            if (!force && this.NextCacheInvalidationCheck > now)
            {
                return removeIds;
            }

            var lastRefreshed = new List<DateTime>();
            var minLastRefreshed = now;
            // The delete predicate also collects data: stale items are removed and their
            // categories marked expired, and kept items record their LastRefreshed and the oldest
            // one seen; the returned count is what remains.
            var numberCached = this.ItemsDao.Delete(d =>
            {
                var invalid = (now - d.LastRefreshed) > CacheValidTimeSpan;
                if (invalid)
                {
                    removeIds.Add(d.Id);
                    d.Categories.ForEach(this.SetCategoryExpired);
                    return invalid;
                }

                lastRefreshed.Add(d.LastRefreshed);
                if (d.LastRefreshed < minLastRefreshed)
                {
                    minLastRefreshed = d.LastRefreshed;
                }

                return invalid;
            });

            // Example: 103 items remain and the maximum is 100, so toRemoveCount is 3 and the
            // cutoff is the third-oldest refresh time after sorting.
            if (numberCached > this.MaxNumberOfCachedItems)
            {
                lastRefreshed.Sort();

                var toRemoveCount = numberCached - this.MaxNumberOfCachedItems;
                minLastRefreshed = lastRefreshed[toRemoveCount - 1];


                this.ItemsDao.Delete(d =>
                {
                    // The counter stops removal after toRemoveCount items, so items tied with the
                    // cutoff time beyond that number are kept.
                    if (toRemoveCount <= 0 || (d.LastRefreshed > minLastRefreshed))
                    {
                        return false;
                    }

                    toRemoveCount--;
                    d.Categories.ForEach(this.SetCategoryExpired);
                    return true;
                });
            }

            // If nothing is stored, minLastRefreshed is still now, so the next check comes 90 days
            // later.
            this.NextCacheInvalidationCheck = minLastRefreshed + CacheValidTimeSpan;

            return removeIds;
        }

        private async Task<IReadOnlyList<T>> RefreshCategorizedDataByCategoryId(int categoryId,
            CancellationToken token)
        {
            // The subclass builds a fresh operation for this category, and the cancellation token
            // is passed through.
            var data = await this.GetCategoryItemsApiOperation(categoryId).SendAsync(token, false)
                .ConfigureAwait(false);

            if (data != null)
            {
                UpdateItemsCache(data, categoryId);
            }

            // Publishing happens even when data is null.
            this.PublishMessageAfterRefreshCategoriesByCategoryId(categoryId, data);

            return data;
        }

        private List<T> LoadCachedDataByCategory(int categoryId)
        {
            // Items whose category list contains the id, read from the store.
            return ItemsDao.Load(item => item.Categories.Contains(categoryId));
        }

        private void UpdateItemsCache(IReadOnlyList<T> items, int categoryId)
        {
            // Sweeps are forced only when the save shows more than MaxNumberOfCachedItems stored;
            // otherwise TryClearCachedData runs only once its check time has come.
            var needToShrink = false;
            if (items != null)
            {
                var numberCached = ItemsDao.AddOrUpdate(items, categoryId);
                needToShrink = numberCached > this.MaxNumberOfCachedItems;
            }

            TryClearCachedData(needToShrink);
        }
    }
}
