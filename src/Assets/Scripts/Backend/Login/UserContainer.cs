using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using PeldaRia.Logging;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Logging;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.TrainingPeaks;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription.Store;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.Login
{
    /// <summary>
    /// Services of the logged user. <see cref="Configure"/> creates them for the user and registers them
    /// into the application container (<see cref="IoC"/>), <see cref="LogoutAll"/> and <see cref="RemoveAll"/>
    /// end them at logout.
    /// </summary>
    [UsedImplicitly]
    public class UserContainer
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly SimpleContainer container;
        private readonly AppSettingsManager settingsManager;
        private readonly RefreshManager refreshManager;
        private readonly LogOnceManager logOnceManager;

        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly List<UserRefreshable> refreshables = new List<UserRefreshable>();

        private bool initialized;

        public UserContainer(SimpleContainer container, AppSettingsManager settingsManager,
            RefreshManager refreshManager, LogOnceManager logOnceManager)
        {
            this.container = container;
            this.settingsManager = settingsManager;
            this.refreshManager = refreshManager;
            this.logOnceManager = logOnceManager;
        }

        /// <summary>
        /// Creates the services of the <paramref name="user"/>.
        /// </summary>
        /// <param name="isUserFresh">the user data has just been downloaded from the API</param>
        public void Configure(UserData user, bool isUserFresh)
        {
            int userId = user.Id;
            log.Info($"Configuring services of user {userId}");

            logOnceManager.SetUserId(userId);
            container.GetInstance<FeatureManager>().SetUserId(userId);

            var userManager = new UserManager(user, isUserFresh);
            Add<IUserManager>(userManager);
            Add<IActivityManager>(new ActivityManager(userId));
            Add<IChallengeManager>(new ChallengeManager(userId));
            Add(new RouteManager(userId, userManager.GetSettings().SelectedSportProfile));
            Add(new WorkoutManager(userId));
            Add(new EventManager(userId));
            Add(new OnlineRaceManager(userId));
            Add(new TrainingPeaksManager(userId));
            Add(new TrainingManager());
            if (IapSubscriptionManager.IsCurrentPlatformSupported)
            {
                // elsewhere the dashboard offers the web page of the licence
                Add(new IapSubscriptionManager(userManager));
            }

            var userDeviceSetsDao = new UserDeviceSetsDao(userId);
            Add(userDeviceSetsDao);
            IDeviceSetsDao deviceSetsDao = settingsManager.Load().UseGlobalBike
                ? container.GetInstance<GlobalDeviceSetsDao>()
                : (IDeviceSetsDao)userDeviceSetsDao;
            Add(new DeviceSetManager(deviceSetsDao));
        }

        /// <summary>
        /// Starts the work of the services once the user is logged in: the import of the activities and
        /// the background refreshing.
        /// </summary>
        public void Init()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;

            Get<IActivityManager>()?.Init();

            foreach (object service in services.Values)
            {
                if (service is IRefreshable refreshable)
                {
                    var userRefreshable = new UserRefreshable(refreshable);
                    refreshables.Add(userRefreshable);
                    refreshManager.Register(userRefreshable);
                }
            }
        }

        /// <summary>
        /// Service <typeparamref name="T"/> of the logged user, or <c>null</c> if no user is configured.
        /// </summary>
        public T Get<T>() where T : class
        {
            return services.TryGetValue(typeof(T), out object service) ? (T)service : null;
        }

        /// <summary>
        /// Ends the work of the services of the user.
        /// </summary>
        public void LogoutAll()
        {
            foreach (UserRefreshable refreshable in refreshables)
            {
                refreshable.Remove();
            }

            refreshables.Clear();

            foreach (object service in services.Values)
            {
                (service as IDisposable)?.Dispose();
            }

            logOnceManager.SetUserId(-1);
            container.GetInstance<FeatureManager>().SetUserId(FeatureManager.UserNotLoggedIn);
        }

        /// <summary>
        /// Removes the services of the user from the application container.
        /// </summary>
        public void RemoveAll()
        {
            foreach (Type type in services.Keys)
            {
                container.UnregisterHandler(type, null);
            }

            services.Clear();
            initialized = false;
        }

        private void Add<T>(T service)
        {
            container.UnregisterHandler(typeof(T), null);
            container.RegisterInstance(typeof(T), null, service);
            services[typeof(T)] = service;
        }

        /// <summary>
        /// Refreshable of a service of the user: it is dropped by the <see cref="RefreshManager"/> once the user
        /// logs out.
        /// </summary>
        private sealed class UserRefreshable : IRefreshable
        {
            private readonly IRefreshable refreshable;
            private volatile bool removed;

            public UserRefreshable(IRefreshable refreshable)
            {
                this.refreshable = refreshable;
            }

            public void Remove()
            {
                removed = true;
            }

            public Task RefreshAsync()
            {
                if (removed)
                {
                    throw new ObjectDisposedException(refreshable.ToString(), "The user logged out.");
                }

                return refreshable.RefreshAsync();
            }
        }
    }
}
