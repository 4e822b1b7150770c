/*
 * Serves route categories, route lists, details and recommendations for one user, always filtered
 * to the active sport profile. Category and route list data come from the CategoryItemsManager
 * base, while details and recommendations sit behind cache-sync objects that load from a RouteDao
 * and refresh through API operations once their sync span has passed. Changing the sport profile,
 * directly or through a UserSettingsChangedMessage, wipes the stored route data and expires both
 * caches. Each refresh saves its result to the DAO and publishes a messenger message so listeners
 * can update. Rating and favouriting send their change and then re-fetch the route detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Api;
using Sydenor.Backend.Category;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;


namespace Sydenor.Backend.Route
{
    public class RouteManager : CategoryItemsManager<RouteInfoData>,
        IHandle<UserSettingsChangedMessage>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        
        // Cache 90 dní:
        private readonly TimeSpan routeCacheValidTimeSpan = TimeSpan.FromDays(90);
        
        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
        
        /// <summary>
        /// Read once when the type initialises: one minute when AlwaysRefreshFromApi is set,
        /// otherwise one hour, and a later config change does not affect it.
        /// </summary>
        private static readonly TimeSpan RouteSyncSpan = AppConfig.AlwaysRefreshFromApi
            ? DebugSyncSpan
            : TimeSpan.FromHours(1);
        
        /// <summary>
        /// Recommendations go stale after five minutes whatever the config says.
        /// </summary>
        private static readonly TimeSpan RecommendedSyncSpan = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Checked before building debug log strings so the interpolation is skipped when debug
        /// logging is off.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled;
        
        /// <summary>
        /// Created in the constructor as a separate RouteDao instance from the one passed to the
        /// base, both for the same user.
        /// </summary>
        private readonly RouteDao routeDao;
        private readonly CacheSyncOne<IReadOnlyList<RouteRecommendationData>> recommendedCacheSync;
        private readonly CacheSync<int, RouteDetailData> detailCacheSync;
        private SportProfile activeSportProfile;
        public SportProfile ActiveSportProfile
        {
            get => activeSportProfile;
            set
            {
                // Setting the same profile again is a no-op, so repeated settings messages do not
                // wipe the caches.
                if (value == activeSportProfile)
                    return;
                
                activeSportProfile = value;
                // Stored routes were filtered and fetched for the old profile, so all cached data
                // is dropped and both caches expired.
                ClearCachedData();
            }
        }
        private readonly HttpRequestManager requestManager;
        
        /// <summary>
        /// HttpRequestManager must already be registered with IoC, and subscribing to the base's
        /// messenger is what routes UserSettingsChangedMessage to Handle.
        /// </summary>
        public RouteManager(int userId, SportProfile activeSportProfile)
            : base(new CategoryDao("routes", userId), new RouteDao(userId))
        {
            requestManager = IoC.Get<HttpRequestManager>();
            routeDao = new RouteDao(userId);
            // Details load from the DAO by route id and refresh through RefreshRouteDetail once
            // RouteSyncSpan has passed.
            detailCacheSync = new CacheSync<int, RouteDetailData>(routeDao.LoadRouteDetail, RefreshRouteDetail,
                RouteSyncSpan);
            recommendedCacheSync = new CacheSyncOne<IReadOnlyList<RouteRecommendationData>>(routeDao.LoadRecommended,
                RefreshRecommended, RecommendedSyncSpan);
            this.activeSportProfile = activeSportProfile;
            messenger.Subscribe(this);
        }
        
        public override void ClearCachedData()
        {
            // The base data is cleared first, then the route store is emptied and both caches are
            // marked expired so the next Get refreshes.
            base.ClearCachedData();
            
            routeDao.RemoveAll();
            detailCacheSync.SetExpiredAll();
            recommendedCacheSync.SetExpired();
        }

        protected override ApiOperationGetCategories GetCategoriesApiOperation =>
            new ApiOperationGetRouteCategories(ActiveSportProfile);

        protected override ApiOperation<IReadOnlyList<RouteInfoData>> GetCategoryItemsApiOperation(int categoryId)
        {
            return new ApiOperationGetRoutesList(categoryId, ActiveSportProfile);
        }

        /// <summary>
        /// expired comes straight from the base; only the returned list is narrowed to routes
        /// suitable for the active profile.
        /// </summary>
        public IReadOnlyList<RouteInfoData> GetRoutesInfo(int categoryId, out bool expired)
        {
            return GetCategoryItems(categoryId, out expired)
                .Where(RouteFilter)
                .ToList();
        }

        public RouteInfoData GetRouteInfo(int routeId)
        {
            // Reads only local storage and makes no request, so a route that was never fetched
            // gives null.
            RouteInfoData routeData = routeDao.Load(routeId);
            if (routeData == null)
                return null;
            if (!routeData.IsSuitableForSport(ActiveSportProfile))
                return null;
            return routeData;
        }

        public RouteDetailData GetRouteDetail(int routeId)
        {
            // Get may return a cached detail; a detail for a route that does not suit the active
            // profile is hidden as null.
            var routeDetail = detailCacheSync.Get(routeId);
            if (routeDetail == null)
                return null;
            if (!routeDetail.RouteInfo.IsSuitableForSport(ActiveSportProfile))
                return null;
            return routeDetail;
        }

        public IReadOnlyList<RouteRecommendationData> GetRecommended()
        {
            return recommendedCacheSync.Get();
        }

        public async Task<RouteDetailData> GetFreshRouteDetailAsync(int routeId, CancellationToken token = default)
        {
            // Unlike GetRouteDetail, this awaits a refresh instead of settling for cached data,
            // then applies the same sport filter.
            var routeDetail = await detailCacheSync.GetFreshAsync(routeId, token);
            if (routeDetail == null)
                return null;
            return routeDetail.RouteInfo.IsSuitableForSport(ActiveSportProfile) ? routeDetail : null;
        }

        public async Task<IReadOnlyList<RouteInfoData>> SearchRoutes(RouteSearchFilter filter,
            CancellationToken token = default)
        {
            // The caller's filter object is modified in place, so any SportProfile it carried is
            // replaced.
            filter.SportProfile = ActiveSportProfile;
            var operation = new ApiOperationGetRoutesList(filter);
            var routes = await operation.SendAsync(token);
            // A null API result stays null instead of becoming an empty list.
            return routes?.Where(RouteFilter).ToList();
        }

        /// <summary>
        /// Static and uncached: each call sends a new request.
        /// </summary>
        public static Task<IReadOnlyList<RouteSplitResultData>> GetSplitResults(int id, CancellationToken token)
        {
            var operation = new ApiOperationGetRouteSplitResults(id);
            return operation.SendAsync(token);
        }

        public static Task<IReadOnlyList<VirtualPartnerData>> GetVirtualPartners(int id, VirtualPartnerFilter filter,
            int limit, int offset)
        {
            var operation = new ApiOperationGetVirtualPartners(id, filter, limit, offset);
            return operation.SendAsync();
        }

        /// <summary>
        /// Any exception from the request is caught and logged only at debug level, so a result of
        /// 0 means either no riders or a failed request.
        /// </summary>
        public async Task<int> GetLiveRidersCount(int routeId)
        {
            var operation = new ApiGatewayOperationRidersCount(routeId);
            try
            {
                var response = await operation.SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(false);
                return response.Count;
            }
            catch (Exception ex)
            {
                if (Debug)
                    log.Debug(ex,
                        $"Error when reading data from given ApiGatewayEndpoint: {operation.GetRequestId()} error: {ex.Message}");
            }

            return 0;
        }
        
        /// <summary>
        /// Chosen virtual partners live only in local storage, keyed by route id.
        /// </summary>
        public IReadOnlyList<VirtualPartnerData> LoadChosenVirtualPartners(int id)
        {
            return routeDao.LoadVirtualPartners(id);
        }

        public void SaveChosenVirtualPartners(int id, IList<VirtualPartnerData> vps)
        {
            routeDao.SaveVirtualPartners(id, vps);
        }

        private async Task<IReadOnlyList<RouteRecommendationData>> RefreshRecommended()
        {
            var operation = new ApiOperationGetRecommendedList();

            var recommended = await operation.SendAsync().ConfigureAwait(false);
            // On a null response nothing is saved or published, and the caller receives null.
            if (recommended == null)
                return null;

            routeDao.SaveRecommended(recommended);

            // Listeners get a copy of the list made with ToList.
            messenger.PublishOnCurrentThread(new RecommendedRoutesRefreshedMessage(recommended.ToList()));
            return recommended;
        }
        
        private async Task<RouteDetailData> RefreshRouteDetail(int routeId, CancellationToken token)
        {
            var operation = new ApiOperationGetRouteDetail(routeId, null);
            var data = await operation.SendAsync(token).ConfigureAwait(false);
            
            // Only real data is saved, followed by a non-forced TryClearCachedData pass.
            if (data != null)
            {
                routeDao.AddOrUpdateDetail(routeId, data);
                TryClearCachedData(false);
            }
            
            // Published even when data is null, so listeners also learn of a refresh that returned
            // nothing.
            messenger.PublishOnCurrentThread(new RouteDetailRefreshedMessage(routeId, data));
            
            return data;
        }
        
        public void Handle(UserSettingsChangedMessage message)
        {
            // Assigned through the property so a changed profile triggers ClearCachedData.
            ActiveSportProfile = message.Data.SelectedSportProfile;
        }

        /// <summary>
        /// async void, so callers cannot await it; the detail is re-fetched after the rating
        /// request completes, whatever that request returned.
        /// </summary>
        public async void RateRoute(int routeId, int rating)
        {
            var operation = new ApiOperationRateRoute(routeId, rating);
            
            await operation.SendAsync().ConfigureAwait(false);
            await RefreshRouteDetail(routeId, CancellationToken.None);
        }
        
        public void AddToFavourites(int routeId)
        {
            SetFavouriteRoute(routeId, OperationFavouriteType.Add);
        }
        
        public void RemoveFromFavourites(int routeId)
        {
            SetFavouriteRoute(routeId, OperationFavouriteType.Remove);
        }
        
        /// <summary>
        /// Awaits the favourite request, then refreshes the route detail, then the categories, one
        /// after another.
        /// </summary>
        private async void SetFavouriteRoute(int routeId, OperationFavouriteType type)
        {
            var operation = new ApiOperationFavourite(routeId, type);

            await operation.SendAsync().ConfigureAwait(false);
            
            await RefreshRouteDetail(routeId, CancellationToken.None);
            await RefreshCategories();
        }

        private bool RouteFilter(RouteInfoData routeInfo)
        {
            return routeInfo.IsSuitableForSport(ActiveSportProfile);
        }

        /// <summary>
        /// Deletes stored routes and expires details but, unlike ClearCachedData, leaves the
        /// recommendation cache and base data untouched.
        /// </summary>
        public void ClearRouteCache()
        {
            routeDao.Delete();
            detailCacheSync.SetExpiredAll();
        }

        protected override List<int> TryClearCachedData(bool force = false)
        {
            List<int> itemsListToRemove = base.TryClearCachedData(force);
            // Each id the base reports as removed is also expired in the detail cache, which is
            // keyed by route id.
            foreach (int removedCategoryId in itemsListToRemove)
                detailCacheSync.SetExpired(removedCategoryId);
            return itemsListToRemove;
        }
        
        public override IReadOnlyList<CategoryData> GetCategories(out bool expired)
        {
            // Categories not suited to the active sport profile are dropped; expired is passed
            // through unchanged.
            return base.GetCategories(out expired)
                .Where(category => category.IsSuitableForSport(ActiveSportProfile))
                .ToList();
        }

        protected override void PublishMessageAfterRefreshCategories(IReadOnlyList<CategoryData> categories)
        {
            messenger.PublishOnCurrentThread(new RouteCategoriesRefreshedMessage(categories));
        }

        protected override void PublishMessageAfterRefreshCategoriesByCategoryId(int categoryId,
            IReadOnlyList<RouteInfoData> itemsList)
        {
            messenger.PublishOnCurrentThread(new RoutesInfoRefreshedMessage(categoryId, itemsList));
        }
    }
}
