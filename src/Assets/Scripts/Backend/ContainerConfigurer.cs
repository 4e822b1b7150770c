/*
 * Registers the application-wide backend services in the Caliburn.Micro SimpleContainer. Most are
 * singletons, created when first resolved rather than when registered. The device environment is
 * registered as an existing instance. RefreshManager comes from a handler that builds it once and
 * registers its refreshables at that moment.
 */
using Assets.Scripts.Translation;
using Caliburn.Micro;
using Sydenor.Backend.Analytics.GoogleAnalytic;
using Sydenor.Backend.Api;
using Sydenor.Backend.AR;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Login;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Services;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;

namespace Sydenor.Backend
{
    /// <summary>
    /// The application-wide backend services. The services of the logged user are created by <see cref="UserContainer"/>.
    /// </summary>
    public class ContainerConfigurer : ContainerConfigurerBase
    {
        public override void Configure(SimpleContainer container)
        {
            container.Singleton<IStorageManager, StorageManager>();
            // PlatformMethods resolves to the Mac implementation.
            container.Singleton<PlatformMethods, MacPlatformMethods>();
            container.Singleton<IHttpClientFactory, HttpClientFactory>();
            container.Singleton<HttpRequestManager>();
            container.Singleton<ApiManager>();
            // One shared UserContainer later registers and removes the per-user services in this
            // same container.
            container.Singleton<UserContainer>();
            container.Singleton<ILoginManager, LoginManager>();
            container.Singleton<AppSettingsManager>();
            container.Singleton<UserDao>();
            container.Singleton<GlobalDeviceSetsDao>();
            container.Singleton<LogOnceManager>();
            container.Singleton<GaConfiguration>();
            container.Singleton<GoogleAnalytics>();
            container.Singleton<IApiCheckingService, HeadHttpRequestApiCheckingService>();
            container.Singleton<INetworkCheckingManager, NetworkCheckingManager>();
            container.Singleton<FeatureManager>();
            container.Singleton<I18nUpdateManager>();
            container.Singleton<Updater.Updater>();
            container.Singleton<RouteVideoManager>();
            container.Singleton<ARManager>();
            // The environment instance is fetched while Configure runs, and that same object is
            // returned on every resolution.
            container.Instance<IDeviceEnvironment>(DeviceEnvironment.GetInstance());
            container.Singleton<MainDeviceAdapter>();
            container.Singleton<TrainerManager>();

            // RefreshManager resolves INetworkCheckingManager as it is created, so it is made on first use,
            // with the application-wide refreshables registered.
            RefreshManager refreshManager = null;
            // The captured local holds the single instance between calls to the handler.
            container.RegisterHandler(typeof(RefreshManager), null, c =>
            {
                // Later resolutions skip this block, so the three refreshables are registered only
                // once.
                if (refreshManager == null)
                {
                    refreshManager = new RefreshManager();
                    // Resolving these may create their singletons here, on first use.
                    refreshManager.Register(c.GetInstance<INetworkCheckingManager>());
                    refreshManager.Register(c.GetInstance<FeatureManager>());
                    refreshManager.Register(c.GetInstance<I18nUpdateManager>());
                }

                return refreshManager;
            });
        }
    }
}
