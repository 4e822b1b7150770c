/*
 * Holds the logged-in user's data and settings in memory, backed by UserDao, and syncs the user
 * with the API through a CacheSyncOne that uses the in-memory copy as cache and
 * ApiOperationGetUser as source. Local edits go through Save or SaveIf, which reload the stored
 * record, apply the change, mark it locally changed, persist it and start a refresh. On each API
 * fetch, the side with the newer LastUpdate decides the body and appearance fields, and the jersey
 * is checked against the AR jersey list. When local data had to win, the user is pushed back with
 * ApiOperationPutUser. userLock guards the user field, while settings have their own lock and load
 * lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.AR;
using Sydenor.Backend.Device;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using Caliburn.Micro;

namespace Sydenor.Backend.User
{
    public class UserManager : EventAggregatorSubscriber, IUserManager, IRefreshable, IDataEditable<UserSettingsData>, IDataEditable<UserData>, IHandle<DeviceAdapterStateChangedMessage>, ICachedData
    {
        public const int MinimumUserAge = 15;
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// The sync interval is one minute when AppConfig.AlwaysRefreshFromApi is set, and two
        /// hours otherwise.
        /// </summary>
        private static readonly TimeSpan UserSyncSpan = AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromMinutes(1) : TimeSpan.FromHours(2);
        
        private readonly UserDao userDao;
        
        private readonly int userId;
        private readonly object userLock = new object();
        /// <summary>
        /// Throttles background refresh attempts. It is reset only after a fetch returns a user.
        /// </summary>
        private readonly ExpRetryCheck userRefreshCheck = new ExpRetryCheck(2, 7);
        private UserData user;
        private readonly CacheSyncOne<UserData> cacheSyncUser;
        
        private readonly object settingsLock = new object();
        private UserSettingsData settings;
        private readonly ARManager arManager;

        public UserManager(UserData user, bool isUserFresh)
        {
            // The passed-in user has its old palette skin color mapped before anything else, so
            // this holds even before the first API fetch.
            this.user = user ?? throw new ArgumentNullException(nameof(user));
            FixSkinColor(user);
            
            arManager = IoC.Get<ARManager>();
            userId = user.Id;
            userDao = IoC.Get<UserDao>();

            // The in-memory user serves as the cache and the API fetch as the source. isUserFresh
            // marks the cache fresh at construction.
            cacheSyncUser = new CacheSyncOne<UserData>(GetUserFromCache, GetUserFromApi, UserSyncSpan);
            if (isUserFresh)
            {
                cacheSyncUser.SetFresh();
            }
        }

        /// <summary>
        /// Drops the in-memory user, expires the sync, asks the UI to log out and clears the stored
        /// user data. After this, GetUser returns null.
        /// </summary>
        public void ClearCachedData()
        {
            user = null;
            cacheSyncUser.SetExpired();
            messenger.BeginPublishOnUIThread(new DoLogoutUserMessage());
            userDao.RemoveAll();
        }

        /// <summary>
        /// Returns the in-memory copy under userLock without triggering a refresh, so the result
        /// may be stale.
        /// </summary>
        public UserData GetUser()
        {
            return GetUserFromCache();
        }

        public async Task<int> GetEstimatedUserFtp()
        {
            return await new ApiOperationGetEstimatedUserFtp().SendAsync(false);
        }

        private UserData LoadUser(int id)
        {
            return userDao.Load(id);
        }

        public void Save(Action<UserData> dataActions)
        {
            SaveIf(s =>
            {
                dataActions(s);
                return true;
            });
        }

        /// <summary>
        /// Edits start from the stored record, not the in-memory one. A missing record, or a false
        /// return from the callback, skips every write and message.
        /// </summary>
        public void SaveIf(Func<UserData, bool> dataActionsFunc)
        {
            var freshUser = LoadUser(userId);
            if (freshUser == null || !dataActionsFunc(freshUser))
            {
                return;
            }
            
            // DoGetUserFromApi compares this LastUpdate with the server's to decide whether the
            // local body and appearance fields should be kept.
            freshUser.SetLastUpdateAsLocallyChanged();
            
            lock (userLock)
            {
                user = freshUser;
                userDao.Save(user);
            }
           
            // Expiring and then calling GetFreshAsync starts a fetch that is not awaited. The
            // change message below goes out with the local copy before that fetch finishes.
            cacheSyncUser.SetExpired();
            cacheSyncUser.GetFreshAsync();
            
            messenger.PublishOnUIThread(new UserDataChangedMessage(user));
        }

        /// <summary>
        /// Forces a fetch regardless of the sync interval, and lets the caller await the result.
        /// </summary>
        public Task<UserData> RefreshUser()
        {
            cacheSyncUser.SetExpired();
            return cacheSyncUser.GetFreshAsync();
        }

        /// <summary>
        /// Settings load once and then stay cached until SaveIf replaces them.
        /// </summary>
        public UserSettingsData GetSettings()
        {
            lock (settingsLock)
            {
                if (settings == null)
                {
                    settings = LoadSettings(userId);
                }
                return settings;
            }
        }

        private UserSettingsData LoadSettings(int id)
        {
            return userDao.LoadSettings(id);
        }

        /// <summary>
        /// Follows the same reload, change and save pattern as for UserData. Settings, however,
        /// have no sync or API push; only storage and the change message are updated.
        /// </summary>
        public void SaveIf(Func<UserSettingsData, bool> changeSettingsFunc)
        {
            var freshSettings = LoadSettings(userId);
            if (freshSettings == null || !changeSettingsFunc(freshSettings))
            {
                return;
            }
            
            lock (settingsLock)
            {
                settings = freshSettings;
                userDao.SaveSettings(settings);
            }
            
            messenger.PublishOnUIThread(new UserSettingsChangedMessage(freshSettings));
        }

        public void Save(Action<UserSettingsData> changeAction)
        {
            SaveIf(s =>
            {
                changeAction(s);
                return true;
            });
        }

        /// <summary>
        /// This is the background refresh path. Each guard below skips the refresh, and only a
        /// returned user resets the retry throttle.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            // Prevents a second fetch while GetUserFromApi is still running.
            if (requestInProgress)
                return;
            
            if (!cacheSyncUser.IsExpired())
            {
                return;
            }

            if (!userRefreshCheck.CheckRetry())
            {
                return;
            }
            
            var u = await cacheSyncUser.GetFreshAsync();
            if (u != null)
            {
                userRefreshCheck.Reset();
            }
        }    
        
        private UserData GetUserFromCache()
        {
            lock (userLock)
            {
                return user;
            }
        }

        /// <summary>
        /// Set around the API call so RefreshAsync does not start an overlapping fetch. It is
        /// volatile because the continuation after ConfigureAwait(false) may run on another thread.
        /// </summary>
        private volatile bool requestInProgress;

        private async Task<UserData> GetUserFromApi()
        {
            requestInProgress = true;
            var u = await DoGetUserFromApi().ConfigureAwait(false);
            requestInProgress = false;
            return u;
        }
        
        private async Task<UserData> DoGetUserFromApi()
        {
            var freshUser = await new ApiOperationGetUser().SendAsync(false).ConfigureAwait(false);
            if (freshUser == null)
            {
                return null;
            }
            
            // A response carrying a different user id is rejected, so it never overwrites the
            // logged-in user's data.
            if (freshUser.Id != userId)
            {
                log.Error($"Downloaded user has wrong logged user id: {userId}, downloaded id: {freshUser.Id}");
                return null;
            }

            FixSkinColor(freshUser);
            
            // The jersey list is fetched before taking userLock. A null or empty list is only
            // logged, and the jersey check then leaves JerseyId unchanged.
            var arJerseyList = await arManager.GetJerseyList().ConfigureAwait(false);
            if (arJerseyList == null || !arJerseyList.Any())
            {
                log.Warn($"Failed to retrieve jersey list. User {userId} may not have consistent appearance.");
            }
            
            var sendUserAfter = false;
            lock (userLock)
            {
                // When the local copy is newer than the server's, the local body and appearance
                // fields are copied into the fresh user, and a push is scheduled so the server
                // catches up.
                if (user.LastUpdate > freshUser.LastUpdate)
                {
                    UpdateFreshUserWithLocalData(freshUser);
                    sendUserAfter = true;
                }
                
                user = freshUser;
                // Stamps LastServerUpdate with the current time, which restarts the offline and
                // remaining time countdowns in UserSubscriptionHelper.
                UpdateUserSubscriptionTimestamp();
                // A jersey correction also marks the user as locally changed, so the correction
                // has to be pushed as well.
                if (TryFixUserJerseyConsistency(user, arJerseyList))
                {
                    sendUserAfter = true;
                }
                
                userDao.Save(user);
            }

            if (sendUserAfter)
            {
                // The push runs in the background and is not awaited. SendUserUpdate stores the
                // server's LastUpdate only if no newer local change happened meanwhile.
                Task.Run(()=> SendUserUpdate(user));
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("User refreshed.");
            }
            
            messenger.PublishOnCurrentThread(new UserRefreshedMessage(user));
            return user;
        }

        private void UpdateUserSubscriptionTimestamp()
        {
            user.Subscription.LastServerUpdate = DateTimeUtils.UnixTime;
        }

        /// <summary>
        /// Copies only gender, weight, height, FTP, skin color and jersey fields. All other fields
        /// keep the server's values.
        /// </summary>
        private void UpdateFreshUserWithLocalData(UserData freshUser)
        {
            freshUser.Gender = user.Gender;
            freshUser.Weight = user.Weight;
            freshUser.Height = user.Height;
            freshUser.Ftp = user.Ftp;
            freshUser.SkinColor = user.SkinColor;
            freshUser.JerseyId = user.JerseyId;
            freshUser.JerseyColor = user.JerseyColor;
        }

        /// <summary>
        /// Exceptions from the jersey check are logged and treated as no change, so a refresh still
        /// completes.
        /// </summary>
        private static bool TryFixUserJerseyConsistency(UserData user, IReadOnlyList<ARJerseyData> jerseyList)
        {
            try
            {
                if (FixUserJerseyConsistency(user, jerseyList))
                {
                    user.SetLastUpdateAsLocallyChanged();
                    
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Unable to FixUserJerseyConsistency, " + ex.Message);
            }
            
            return false;
        }
        
        /// <summary>
        /// Sends the user to the API. If the server returns a positive LastUpdate, it is stored
        /// only when the in-memory user still has the LastUpdate that was sent. Example: if a local
        /// edit changed LastUpdate in between, the server value is dropped, so the newer edit keeps
        /// its mark.
        /// </summary>
        private async Task SendUserUpdate(UserData updateUser)
        {
            var updatedLastUpdate = await new ApiOperationPutUser(updateUser).SendAsync(false).ConfigureAwait(false);
            
            // A zero or negative result means no usable LastUpdate came back.
            if (updatedLastUpdate <= 0)
            {
                return;
            }

            lock (userLock)
            {
                if (user.LastUpdate != updateUser.LastUpdate)
                {
                    return;
                }
                
                user.LastUpdate = updatedLastUpdate;
                userDao.Save(user);
            }
        }
        
        /// <summary>
        /// Career jerseys must match the user's career level, and any other jersey must be in the
        /// list and unlocked. Otherwise the first unlocked jersey is used. Returns true whenever
        /// JerseyId is reassigned.
        /// </summary>
        private static bool FixUserJerseyConsistency(UserData user, IReadOnlyList<ARJerseyData> jerseyList)
        {
            if (jerseyList.IsNullOrEmpty())
            {
                return false;
            }

            if (UserWearsCareerLevelJersey(user, jerseyList))
            {
                return FixCareerLevelJerseyConsistency(user, jerseyList);
            }

            if (UserJerseyExistsAndIsNotLocked(user, jerseyList))
            {
                return false;
            }
            
            log.Warn($"Jersey {user.JerseyId} not allowed for user {user.Id}, changing to default");
            // Example: the user wears jersey 5, which is missing or locked, and the list holds
            // locked 1 and then unlocked 2, so JerseyId becomes 2.
            user.JerseyId = FirstOrDefaultJerseyId(jerseyList);
            
            return true;
        }

        private static bool UserJerseyExistsAndIsNotLocked(UserData user, IEnumerable<ARJerseyData> jerseyList)
        {
            return jerseyList.Any(jersey => jersey.Id == user.JerseyId && !jersey.Locked);
        }
        
        private static bool UserWearsCareerLevelJersey(UserData user, IEnumerable<ARJerseyData> jerseyList)
        {
            return jerseyList.Any(j => j.Career && j.Id == user.JerseyId);
        }

        private static bool FixCareerLevelJerseyConsistency(UserData user, IReadOnlyList<ARJerseyData> jerseyList)
        {
            // Candidates are the unlocked jerseys whose CareerLevel equals the user's career
            // Order.
            var jerseysWithUserCareerLevel = jerseyList.Where(j =>
                !j.Locked && j.CareerLevel == user.Career.Order).ToList();
                
            if (jerseysWithUserCareerLevel.IsNullOrEmpty())
            {
                log.Warn($"No jerseys for career level {user.Career.Order}");
                user.JerseyId = FirstOrDefaultJerseyId(jerseyList);
                return true;
            }
                
            if (!jerseysWithUserCareerLevel.Any(j => j.Id == user.JerseyId))
            {
                if (log.IsDebugEnabled)
                {
                    log.Debug("User career jersey changed");
                }
                // Takes the first candidate in list order.
                user.JerseyId = jerseysWithUserCareerLevel.First().Id;
                return true;
            }

            return false;
        }
        
        private static int FirstOrDefaultJerseyId(IEnumerable<ARJerseyData> jerseyList)
        {
            // Gives 0 when every jersey is locked.
            return jerseyList.FirstOrDefault(data => !data.Locked)?.Id ?? 0;
        }
        
        private static void FixSkinColor(UserData user)
        {
            // Maps a color from the old skin palette to the entry at the same index in the new
            // palette. Unknown or already-current values are left unchanged.
            var oldSkinColorIndex = Array.IndexOf(UI.Colors.OldSkinHexColors, user.SkinColor);
            if (oldSkinColorIndex != -1)
            {
                user.SkinColor = UI.Colors.SkinHexColors[oldSkinColorIndex];
            }
        }

        /// <summary>
        /// Records the first time the ANT adapter turns on. Once AntEverUsed is set, later events
        /// return false, so nothing is saved or published again.
        /// </summary>
        void IHandle<DeviceAdapterStateChangedMessage>.Handle(DeviceAdapterStateChangedMessage message)
        {
            if (message.ConnectionInterface == ConnectionInterface.ANT && message.State == DeviceAdapterState.On)
            {
                SaveIf(s =>
                {
                    if (s.AntEverUsed)
                    {
                        return false;
                    }

                    // Assigns true and returns it, so the save goes ahead.
                    return s.AntEverUsed = true;
                });
            }
        }
    }

    /// <summary>
    /// Published after each successful API refresh, carrying the refreshed user.
    /// </summary>
    public class UserRefreshedMessage
    {
        public readonly UserData User;

        public UserRefreshedMessage(UserData user)
        {
            User = user;
        }
    }
}
