/*
 * Runs one-time migration steps when the saved app version differs from the running build, once
 * app-wide and once per user. Each check reads the current build version and the last saved one,
 * defaulting to "0" when nothing is saved and overridable through AppConfig.FakeVersionUpdate. It
 * then runs the steps chosen by comparing the old version with fixed release numbers and saves the
 * current version so they do not repeat. Failures are caught and logged, so they do not stop the
 * new version from being saved.
 */
using System;
using System.Linq;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.AR;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Login;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Updater
{
    public static class UpdateHelper
    {
        /// <summary>
        /// Used as the old version when none was saved; it compares lower than any release, e.g.
        /// Compare("1.1.0", "0") is positive.
        /// </summary>
        private const string DefaultOldVersion = "0";
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public static void CheckAppVersionChanged()
        {
            var (currentVersion, oldVersion) = GetVersions(true);

            // Any difference, a downgrade included, triggers the steps; with all parts forced,
            // "1.2" and "1.2.0" count as different.
            if (VersionComparer.Compare(currentVersion, oldVersion) != 0)
            {
                try
                {
                    OnAppVersionChanged(currentVersion, oldVersion);
                }
                catch (Exception e)
                {
                    log.Error(e, $"Error updating version for app from {oldVersion} to {currentVersion}: {e.Message}");
                }

                // Saved even if a step threw, so a failing migration is not retried on the next
                // start.
                IoC.Get<AppSettingsManager>().Save(s => s.AppVersion = currentVersion);
            }
        }

        public static void CheckAppVersionChangedForUser()
        {
            var userManager = IoC.Get<IUserManager>();
            var (currentVersion, oldVersion) = GetVersions(false);

            if (VersionComparer.Compare(currentVersion, oldVersion) != 0)
            {
                try
                {
                    OnAppVersionChangedForUser(currentVersion, oldVersion);
                }
                catch (Exception e)
                {
                    log.Error(e,
                        $"Error updating version for user {userManager.GetUser().Id} from {oldVersion} to {currentVersion}: {e.Message}");
                }

                // Kept in the user's settings apart from the app-wide value, so each user runs the
                // per-user steps once.
                userManager.Save(s => s.AppVersion = currentVersion);
            }
        }

        private static void OnAppVersionChanged(string newVersion, string oldVersion)
        {
            log.Info($"App version changed from {oldVersion} to {newVersion}");
            Logging.LogOnceExtension.ClearApp();

            if (VersionComparer.Compare(oldVersion,"0.13.0", false) == 0)
            {
                TryClearRememberedUsers();
            }

            // True for any old version below 1.1.0, the default "0" included.
            if (VersionComparer.Compare("1.1.0", oldVersion) > 0)
            {
                TryUpdateForRunningSupport();
            }

           
            if (VersionComparer.Compare(oldVersion, DefaultOldVersion) != 0
                && VersionComparer.Compare("1.6.3", oldVersion) > 0)
            {
                TrySetEnglishLang();
            }
        }

        private static void OnAppVersionChangedForUser(string newVersion, string oldVersion)
        {
            log.Info($"App version changed for user from {oldVersion} to {newVersion}");
            Logging.LogOnceExtension.ClearUser();

            // As with the app-wide checks, the default "0" passes both of these conditions.
            if (VersionComparer.Compare("0.11.1", oldVersion) > 0)
            {
                TryCleanRoutesCache();
            }

            if (VersionComparer.Compare("0.12.3", oldVersion) > 0)
            {
                TryClearArCache();
            }

            // Runs on every version change, with no version condition.
            TrySanitizeUserSettingsData();
        }

        private static (string currentVersion, string oldVersion) GetVersions(bool global)
        {
            var currentVersion = PlatformMethods.GetApplicationVersionWithBuild();
            // global chooses the app-wide settings; otherwise the current user's settings supply
            // the old version.
            var oldVersion = (global ? IoC.Get<AppSettingsManager>().Load().AppVersion
                : IoC.Get<IUserManager>().GetSettings().AppVersion) ?? DefaultOldVersion;

            if (!AppConfig.FakeVersionUpdate.IsNullOrEmpty())
            {
                // Splits at the first run of spaces into at most two tokens: "2.0.0 1.0.0" makes
                // 2.0.0 current and 1.0.0 old, while a single token overrides only the current
                // version.
                var tokens = AppConfig.FakeVersionUpdate.Split(new[] {' '}, 2, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length >= 1)
                    currentVersion = tokens[0].Trim();
                if (tokens.Length >= 2)
                    oldVersion = tokens[1].Trim();
            }

            return (currentVersion, oldVersion);
        }

        private static void TryClearRememberedUsers()
        {
            try
            {
                log.Info("Clearing remembered users");
                var loginManager = IoC.Get<ILoginManager>();
                var rememberedUsers = loginManager?.GetRememberedUsers();
                if (rememberedUsers == null)
                    return;
                foreach (var userData in rememberedUsers)
                {
                    var userDao = new UserDao();
                    var loadedUserSettings = userDao.LoadSettings(userData.Id);
                    // Only users whose stored settings have IsAccessToken set lose their
                    // remembered login; users without stored settings are kept.
                    if(loadedUserSettings != null && loadedUserSettings.IsAccessToken) {
                        loginManager.RemoveRememberMe(userData.Id);
                        log.Info($"Removed {userData.Username}");
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"TryClearRememberedUsers fails: {e.Message}");
            }
        }

        private static void TryUpdateForRunningSupport()
        {
            try
            {
                // Global device sets are migrated first, then each user's own; a throw here or in
                // a user's device-set step ends the loop for the remaining users, as only the
                // sport preselection has a per-user try.
                IoC.Get<GlobalDeviceSetsDao>().TryUpdateTo_1_1_0();
                var userDao = IoC.Get<UserDao>();
                foreach (var userData in userDao.GetAll())
                {
                    var deviceSetService = new UserDeviceSetsDao(userData.Id);
                    deviceSetService.TryUpdateTo_1_1_0();

                    TryPreselectCyclingForExistingUser(userDao, userData.Id);
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"TryUpdateForRunningSupport fails: {e.Message}");
            }
        }

        private static void TryPreselectCyclingForExistingUser(UserDao userDao, int userId)
        {
            try
            {
                var settings = userDao.LoadSettings(userId);
                if(settings != null)
                {
                    // Set to cycling whatever profile was stored before.
                    settings.SelectedSportProfile = SportProfile.Cycling;
                    userDao.SaveSettings(settings);
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"{nameof(TryPreselectCyclingForExistingUser)} failed to update user {userId}" +
                    $" sport to {SportProfile.Cycling}: {e.Message}");
            }
        }

        private static void TryCleanRoutesCache()
        {
            try
            {
                var routeManager = IoC.Get<RouteManager>();
                routeManager.ClearRouteCache();

                var selectedRoute = IoC.Get<IUserManager>().GetSettings().GetSelectedRouteId(SportProfile.Cycling);
                // No refetch when the selected cycling route is the default route or 0.
                if (selectedRoute != DefaultRoute.GetDefaultRouteId(SportProfile.Cycling) && selectedRoute != 0)
                {
                    // Not awaited, so errors it raises after its first await are not caught by
                    // this try.
                    routeManager.GetFreshRouteDetailAsync(selectedRoute);
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"TryCleanRoutesCache fails: {e.Message}");
            }
        }

        private static void TryClearArCache()
        {
            try
            {
                IoC.Get<ARManager>().TryUpdateTo_0_12_3();
            }
            catch (Exception e)
            {
                log.Error(e, $"TryClearArCache fails: {e.Message}");
            }
        }

        private static void TrySetEnglishLang()
        {
            try
            {
                IoC.Get<AppSettingsManager>().Save(data => data.Lang = "en");
            }
            catch (Exception e)
            {
                log.Error(e, $"{nameof(TrySetEnglishLang)} fails: {e.Message}");
            }
        }

        private static void TrySanitizeUserSettingsData()
        {
            // Read outside the try, so a failure here reaches the catch in
            // CheckAppVersionChangedForUser instead.
            var userManager = IoC.Get<IUserManager>();
            var userSettings = userManager.GetSettings();

            try
            {
                var changed = false;
                // Membership is exact float equality against the allowed lists; anything else,
                // e.g. a scale missing from UiScaleValues, is reset to 1.
                if (!UserSettingsData.UiScaleValues.Contains(userSettings.UIScale))
                {
                    userSettings.UIScale = 1f;
                    changed = true;
                    log.Warn($"Invalid {nameof(userSettings.UIScale)} value in UserSettingData, using default");
                }

                if (!UserSettingsData.RealityLevels.Contains(userSettings.RealityLevel))
                {
                    userSettings.RealityLevel = 1f;
                    changed = true;
                    log.Warn($"Invalid {nameof(userSettings.RealityLevel)} value in UserSettingData, using default");
                }

                if (changed)
                {
                    // Only the two sanitized fields are written, and only when at least one
                    // changed.
                    userManager.Save(s =>
                    {
                        s.UIScale = userSettings.UIScale;
                        s.RealityLevel = userSettings.RealityLevel;
                    });
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"{nameof(TrySanitizeUserSettingsData)} fails: {e.Message}");
            }
        }
    }
}
