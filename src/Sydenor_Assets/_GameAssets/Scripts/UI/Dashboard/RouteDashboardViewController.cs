/*
 * Drives a route dashboard: it picks the route to show, passes route info or route detail to the
 * route detail controller, and updates the virtual partner and live rider counts. On Start it
 * restores the saved route for the current sport profile. After that it reacts to two messages: a
 * dashboard route selection switches the route, and new detail for the shown route refreshes it.
 * The routeId field holds the route on screen and is the key for the detail lookup, the count
 * refresh and the message filter.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Dashboard.RouteDetail;
using PeldaRia.UI.Controller;
using DefaultRoute = Sydenor.Backend.Route.DefaultRoute;

namespace Sydenor.UI.Dashboard {
    public class RouteDashboardViewController : ViewController, IHandle<RouteSelectedMessage>, IHandle<RouteDetailRefreshedMessage> {

        public const int TrainingModeIndex = 0;
        public const int RaceModeIndex = 1;
        private RouteManager routeManager;
        private IUserManager userManager;
        private int routeId;

        public RouteDashboardViewBase View { get; private set; }
        public RouteDetailViewController RouteDetailController { get; set; }
        /// <summary>
        /// Invoked with each route that is set, before its detail is looked up.
        /// </summary>
        public Action<RouteInfoData> SetRouteAction;

        public SportProfile CurrentSportProfile {
            // Read from the settings on every access, so a profile change takes effect at once.
            get { return userManager.GetSettings().SelectedSportProfile; }
        }

        protected override void Awake() {
            base.Awake();
            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
            View = GetComponent<RouteDashboardViewBase>();
        }

        protected override void Start() {
            base.Start();

            var settings = userManager.GetSettings();
            int selectedRouteId = settings.GetSelectedRouteId(settings.SelectedSportProfile);
            // A zero or negative id means no saved selection. If the saved id has no cached info,
            // the profile's default route info is used instead.
            if (selectedRouteId <= 0) {
                selectedRouteId = DefaultRoute.GetDefaultRouteId(settings.SelectedSportProfile);
            }
            var routeInfo = routeManager.GetRouteInfo(selectedRouteId) ?? DefaultRoute.GetDefaultRouteInfo(settings.SelectedSportProfile);
            SetRoute(routeInfo);
        }

        private void SetRoute(RouteInfoData routeInfo) {
            // routeId is updated first because the count refresh started from SetRouteDetail reads
            // it.
            routeId = routeInfo.Id;
            SetRouteAction?.Invoke(routeInfo);

            var routeDetail = routeManager.GetRouteDetail(routeId);
            // Cached detail is used when present; without it, only the route info is shown.
            if (routeDetail == null) {
                SetRouteInfo(routeInfo);
            }
            else {
                SetRouteDetail(routeDetail);
            }
        }

        public void RefreshVirtualPartnersView() {
            View.CreateVirtualPartnersView();
        }

        private void SetRouteInfo(RouteInfoData routeInfo) {
            RouteDetailController.SetInfoData(routeInfo, userManager.GetUser().UnitSystem);
        }

        private void SetRouteDetail(RouteDetailData routeDetail) {
            // The detail controller receives the data even when it is null; the checks and the
            // count refresh below run only for real data.
            RouteDetailController.SetDetailData(routeDetail, userManager.GetUser().UnitSystem);
            if (routeDetail == null) {
                return;
            }

            // An inconsistent route still shows its data and counts; the user only sees a flash
            // message, and a warning is logged.
            if (!RouteDetailData.CheckRouteConsistency(routeDetail)) {
                ShowRouteErrorFlashMessage();
                log.Warn($"Wrong route length, route.id = {routeDetail.RouteInfo.Id}");
            }
            RefreshVirtualPartnersAndLiveRidersCount();
        }

        private static void ShowRouteErrorFlashMessage() {
            Factories.FlashMessageFactory.Create(I18n.Dashboard.Get("routeWrongDataError")).Show();
        }

        private async Task<int> GetLiveRidersCount() {
            return await routeManager.GetLiveRidersCount(routeId);
        }

        private async Task HandleSelectedRouteAsync(int routeId) {
            
            var routeInfo = routeManager.GetRouteInfo(routeId);
            // When the info is not cached, the detail is fetched with the waiting indicator shown
            // and the start and watch buttons disabled until the fetch returns.
            if (routeInfo == null){
                View.SetRouteDetailWaitingIndicator(true);
                View.StartButton.Interactable = false;
                View.VirtualPartnersView.WatchButton.Interactable = false;
                var routeDetail = await routeManager.GetFreshRouteDetailAsync(routeId);
                // The view may be destroyed during the await, and touching destroyed Unity objects
                // afterwards would throw.
                if (IsDestroyed) {
                    return;
                }
                // If the fetch fails, routeInfo stays null: the buttons are re-enabled, but the
                // shown route and the saved setting stay unchanged.
                routeInfo = routeDetail?.RouteInfo;
                View.SetRouteDetailWaitingIndicator(false);
                View.StartButton.Interactable = true;
                View.VirtualPartnersView.WatchButton.Interactable = true;
            }
            
            if (routeInfo != null){
                // Returning false skips the save when this route is already the saved one for the
                // current profile.
                userManager.SaveIf(s => {
                    var sportProfile = s.SelectedSportProfile;
                    if (routeId == s.GetSelectedRouteId(sportProfile)){
                        return false;
                    }
    
                    s.SetSelectedRouteId(routeId, sportProfile);
                    return true;
                });
                SetRoute(routeInfo);
            }
        }

        public async void RefreshVirtualPartnersAndLiveRidersCount() {
            // Virtual partners are loaded synchronously before the await; a null list counts as 0.
            var virtualPartners = routeManager.LoadChosenVirtualPartners(routeId);
            int liveRidersCount = await GetLiveRidersCount();
            // The view can be destroyed while the live rider count is being awaited.
            if (!View.IsDestroyed()) {
                View.SetVirtualPartnersCount(virtualPartners?.Count ?? 0, liveRidersCount);
            }
        }

        public void Handle(RouteSelectedMessage message) {
            if (IsDestroyed || message.Context != RouteSelectionContext.DashboardRoute) {
                return;
            }
            // The task is not awaited, so Handle returns before the route has loaded.
            HandleSelectedRouteAsync(message.RouteId);
        }

        public void Handle(RouteDetailRefreshedMessage message) {
            if (IsDestroyed) {
                return;
            }
            // Refreshes for other routes are ignored, so a late result for a route shown earlier
            // does not replace the current one.
            if (message.RouteId != routeId) {
                return;
            }
            SetRouteDetail(message.RouteDetail);
        }
    }
}
