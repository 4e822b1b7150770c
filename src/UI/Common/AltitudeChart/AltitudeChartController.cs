/*
 * Binds a route to the altitude chart view on the same object and keeps the chart's route-hash
 * caption current. Awake finds the BaseAltitudeChartView and resolves the user and AR managers
 * from the IoC container, so it has to run before SetData or any message handler. SetData stores
 * the route and unit system, hides the chart for a null route, otherwise hands the route to the
 * view and then builds the caption. A settings-changed message rebuilds the caption from the
 * stored route, while user data and refresh messages only update UnitSystem.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using static Sydenor.I18n;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Sydenor.Backend.AR;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Extensions;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.UI.Common.AltitudeChart
{
    public class AltitudeChartController : ViewController, IAltitudeChartController, 
        IHandle<UserDataChangedMessage>,
        IHandle<UserSettingsChangedMessage>, 
        IHandle<UserRefreshedMessage>
    {
        private ARManager arManager;
        private IUserManager userManager;
        /// <summary>
        /// Last route given to SetData, kept so a settings change can rebuild the caption; it
        /// becomes null after SetData(null).
        /// </summary>
        private RouteDetailData routeDetail;

        /// <summary>
        /// Chart view taken from the same object in Awake; SetData, ShowRouteHash and SetVisibility
        /// all dereference it.
        /// </summary>
        protected BaseAltitudeChartView aly;

        public UnitSystem UnitSystem { get; set; }
        public bool SpectatorMode { set; get; }

        public Action<int> RiderPinClickedAction { set; get; }

        /// <summary>
        /// Evaluated on each read, so it follows whatever user the user manager returns at that
        /// moment.
        /// </summary>
        public bool CanShowRouteHash => userManager.GetUser().CanShowRouteHash();
        
        protected override void Awake()
        {
            base.Awake();
            aly = GetComponent<BaseAltitudeChartView>();
            userManager = IoC.Get<IUserManager>();
            arManager = IoC.Get<ARManager>();
        }

        /// <summary>
        /// async void, so callers cannot await it and exceptions from ShowRouteHash do not reach
        /// them. Route and units are stored before the null check, so a null route also clears the
        /// remembered route.
        /// </summary>
        public virtual async void SetData(RouteDetailData route, UnitSystem unitSystem, bool timeTrial = false)
        {
            routeDetail = route;
            UnitSystem = unitSystem;

            if (route == null)
            {
                aly.Hidden = true;
                return;
            }
            aly.Hidden = false;
            aly.SetRoute(route, timeTrial);
            
            await ShowRouteHash(route);
        }

        /// <summary>
        /// Only the concrete AltitudeChartView has a caption; any other view type returns at once.
        /// The caption is cleared for a null route, a user who may not see hashes, or the setting
        /// turned off; otherwise it reads "AR: x | Geom: y".
        /// </summary>
        private async Task ShowRouteHash(RouteDetailData route)
        {
            if (!(aly is AltitudeChartView altitudeChartView)) return;

            if (route == null || !CanShowRouteHash || !userManager.GetSettings().ShowRouteHash)
            {
                altitudeChartView.SetRouteHash(null);
                return;
            }

            // Needs a hash of at least 8 characters, as Substring(0, 8) throws on a shorter one.
            string geoHash = route.GeoAndVideoHash().Substring(0, 8);
            if (route.RouteInfo.IsAr)
            {
                // A loading caption goes up first because the AR file lookup below is awaited.
                altitudeChartView.SetRouteHash($"AR: {Other.Get("routeHashLoadingLabel")} | Geom: {geoHash}");
                // Passing CancellationToken.None means the lookup cannot be cancelled from here,
                // even if another route is set meanwhile.
                var arFile = await arManager.GetARFileAsync(route.RouteInfo, CancellationToken.None);
                if (arFile == null)
                {
                    altitudeChartView.SetRouteHash($"AR: {Other.Get("routeHashFileMissingLabel")} | Geom: {geoHash}");
                }
                else
                {
                    // Reads the whole file synchronously, hashes its bytes and shows the first 8
                    // characters of their string form.
                    string arHash = StringUtils.BytesToString(InsecureHasher.Hash(System.IO.File.ReadAllBytes(arFile))).Substring(0, 8);
                    altitudeChartView.SetRouteHash($"AR: {arHash} | Geom: {geoHash}");
                }
            }
            else
            {
                altitudeChartView.SetRouteHash($"AR: {Other.Get("routeHashNotArLabel")} | Geom: {geoHash}");
            }
        }
        
        public void Handle(UserDataChangedMessage message)
        {
            UpdateUnitSystem(message.Data.UnitSystem);
        }

        public void Handle(UserRefreshedMessage message)
        {
            UpdateUnitSystem(message.User.UnitSystem);
        }

        /// <summary>
        /// Rebuilds from the stored route, so with no route set the caption is cleared.
        /// </summary>
        public async void Handle(UserSettingsChangedMessage message)
        {
            await ShowRouteHash(routeDetail);
        }
        
        /// <summary>
        /// Only stores the value; it does not redraw the chart. Subclasses may override it to react
        /// to the change.
        /// </summary>
        protected virtual void UpdateUnitSystem(UnitSystem unitSystem)
        {
            UnitSystem = unitSystem;
        }

        public void SetVisibility(bool visible)
        {
            // Turns the whole chart view on or off, caption included.
            aly.Active = visible;
        }
    }
}
