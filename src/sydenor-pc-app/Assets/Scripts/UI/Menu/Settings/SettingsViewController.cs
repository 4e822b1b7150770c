/*
 * Backs the settings screen. It reads app-level settings through AppSettingsManager and per-user
 * settings through IUserManager, pushes choices and current selections into the SettingsViewBase
 * view, and writes user changes back. Start runs the app-settings Initialize before the
 * user-settings one, and only the latter sets isInitialized, which gates the language dialog. The
 * Update methods save through a lambda on the matching manager; some also publish a message on the
 * messenger, and most report to SettingsScreenAnalytics. Dropdowns work by index into fixed value
 * tables in UserSettingsData or arrays cached here, mapped with Array.IndexOf and array lookup.
 */
using Sydenor.Backend.Analytics;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Translation;
using Sydenor.UI.Sounds;
using Sydenor.UI.Training.Drafting;
using System;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsViewController : ViewController
    {
        private AppSettingsManager appSettingsManager;
        private IUserManager userManager;
        private DeviceSetManager deviceSetManager;
        private SettingsViewBase view;
        private I18n i18n;
        /// <summary>
        /// Cached from RouteVideoData in Initialize; the video quality dropdown's indexes map into
        /// this array.
        /// </summary>
        private int[] videoQualities;
        private string[] languages;
        private bool isInitialized;

        public bool IsInitialized => isInitialized;
        public SettingsScreenController ScreenController { get; set; }
        public String[] SupportedLanguages => I18n.Instance.SupportedLangs;

        public string[] SupportedLanguagesLong => I18n.Instance.SupportedLangLongs;
        /// <summary>
        /// False in builds where BuildConfig.IsLorvavoApp is set, whatever the user is allowed.
        /// </summary>
        public bool CanChangeBikeSource => !PeldaRia.BuildConfig.IsLorvavoApp && userManager.GetUser().CanChangeBikeSource();
        public SportProfile CurrentSportProfile => userManager.GetSettings().SelectedSportProfile;
        public bool CanUseSimulators => userManager.GetUser().CanUseSimulators();
        public bool CanShowRouteHash => userManager.GetUser().CanShowRouteHash();

        /// <summary>
        /// Raised at the end of Start, after both settings passes have filled the view.
        /// </summary>
        public Action NavigationInit;

        public string[] UIScaleItems
        {
            // Each scale becomes a percent label, e.g. 0.5 gives "50%"; the item order matches
            // UiScaleValues so UiScaleIndex can map between them.
            get { return UserSettingsData.UiScaleValues.Select((f) => (f * 100).ToString() + "%").ToArray(); }
        }
        public int UiScaleIndex
        {
            get
            {
                var uiScale = userManager.GetSettings().UIScale;
                // Returns -1 when the stored scale is not one of the table values.
                return Array.IndexOf(UserSettingsData.UiScaleValues, uiScale);
            }
            // The value must be a valid index into UiScaleValues; the scale is saved first, then
            // UIScaleChangedMessage carries it to subscribers on the UI thread.
            set
            {
                var uiScale = UserSettingsData.UiScaleValues[value];
                userManager.Save((s) => s.UIScale = uiScale);
                messenger.PublishOnUIThread(new UIScaleChangedMessage(uiScale));
                Analytics.UpdateUIScale(value);
            }
        }

        public SettingsScreenAnalytics Analytics { get; private set; } = new SettingsScreenAnalytics();

        protected override void Awake()
        {
            base.Awake();

            appSettingsManager = IoC.Get<AppSettingsManager>();
            userManager = IoC.Get<IUserManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            i18n = I18n.Instance;
        }
        protected override void Start()
        {
            base.Start();

            // The view is fetched in Start rather than Awake, and both Initialize passes depend on
            // it.
            view = GetComponent<SettingsViewBase>();
            Initialize(appSettingsManager.Load());
            Initialize(userManager.GetSettings());

            NavigationInit?.Invoke();
        }
        
        private void Initialize(AppSettingsData settings)
        {
            SetSelectedLanguage(settings);

            // videoQualities is set before the stored value is looked up, and UpdateVideoQuality
            // later indexes the same array.
            videoQualities = RouteVideoData.StreamingQualities();
            view.SetVideoQualityItems(GetVideoQualityItems());
            int videoQuality = settings.VideoQuality;
            int qualityIndex = Array.IndexOf(videoQualities, videoQuality);
            // A stored quality outside the table falls back to index 1, the second entry.
            if (qualityIndex == -1)
            {
                qualityIndex = 1;
            }
            view.SetVideoQualitySelectedItem(qualityIndex);

            view.SetGraphicsQualityItems(GetGraphicsQualityItems());
            // The stored graphics setting is used directly as the dropdown index, matching the
            // three labels in GetGraphicsQualityItems.
            view.SetGraphicsQualitySelectedItem(settings.GraphicsQuality);

            view.SetEnableSounds(settings.SoundsEnabled);

            // The global bike toggle is only set up when CanChangeBikeSource allows it;
            // SetUseGlobalBike checks the same condition.
            if (CanChangeBikeSource)
            {
                view.InitializeGlobalBikeToggle(appSettingsManager.Load().UseGlobalBike);
            }

            InitializeSimulator();
        }

        private void InitializeSimulator()
        {
            // Logs the simulator flag and adapter state; the ?. prints an empty state when there
            // is no adapter.
            log.Info(
                $"UseSimulators: {deviceSetManager.UseSimulators}\n" +
                $"{nameof(deviceSetManager.SimulatorDeviceAdapter)} status: {deviceSetManager.SimulatorDeviceAdapter?.State}\n"
            );

            if (CanUseSimulators)
            {
                // Maps the stored simulator power to its table index, which is -1 when the value
                // is not in SimulatorPowerValues.
                var simulatorPowerIndex = GetSimulatorIndexFromPower(deviceSetManager.SimulatorPower);
                view.InitializeSimulatorToggle(deviceSetManager.UseSimulators);
                view.SetSimulatorPowerItems(GetSimulatorPowerValuesItems());
                view.SetSimulatorPowerSelectedItem(simulatorPowerIndex);
            }
        }

        private void Initialize(UserSettingsData settings)
        {
            // The power unit, reality level and drafting controls are filled only for the Cycling
            // profile.
            if (CurrentSportProfile == SportProfile.Cycling)
            {
                view.SetPowerUnitItems(GetPowerUnitItems());
                // The enum value is the dropdown index, so the enum order lines up with
                // GetPowerUnitItems.
                view.SetPowerUnitSelectedItem((int)settings.PowerUnit);
            }

            view.SetRouteAutopause(settings.RouteAutoPause);

            view.SetRiderCameraDistanceItems(GetRiderCameraDistanceItems());
            // Cast to int as the index, relying on the same order as GetRiderCameraDistanceItems.
            view.SetRiderCameraDistanceSelectedItem((int)settings.RiderCameraDistance);

            if (CurrentSportProfile == SportProfile.Cycling)
            {
                view.SetRealityLevelItems(GetRealityLevelItems());
                // Race mode shows reality level 1 and disables the dropdown; UpdateRealityLevel
                // also refuses changes while RaceMode is on.
                var rl = settings.RaceMode ? 1 : settings.RealityLevel;
                var rlIndex = Array.IndexOf(UserSettingsData.RealityLevels, rl);
                view.SetRealityLevelSelectedItem(rlIndex);
                view.SetRealityLevelEnabled(!settings.RaceMode);
            }

            if (CurrentSportProfile == SportProfile.Cycling)
            {
                view.SetDraftingItems(GetDraftingItems());
                var draftingIndex = Array.IndexOf(UserSettingsData.DraftingDisplayUnitsVales, settings.DraftingDisplayUnit);
                // A display unit not in the table selects the first item.
                view.SetDraftingSelectedItem(draftingIndex < 0 ? 0 : draftingIndex);
            }

            view.SetAllowPanorama(userManager.GetSettings().AllowPanorama);

            view.SetEnableDetailAltitudeChart(settings.ShowAltitudeDetail);
            view.SetEnableNearbyList(settings.ShowNearbyRiders);
            view.SetShowSplitInfo(settings.ShowSplitInfo);
            view.SetEnableWarmUp(settings.WarmUpEnabled);
            view.SetEnableCoolDown(settings.CoolDownEnabled);

            view.InitializeShowRouteHashToggle(settings.ShowRouteHash);
            InitializeDebug(settings);

            // Set last, so ShowUpdateLanguageDialog stays inert for the whole setup.
            isInitialized = true;
        }

        private void InitializeDebug(UserSettingsData settings)
        {
        }
        
        /// <summary>
        /// Each of the setters from here to UpdateShowSplitInfo saves one user field through
        /// IUserManager.Save and reports it to analytics without comparing against the stored value
        /// first.
        /// </summary>
        public void UpdatePowerUnit(PowerUnit powerUnit)
        {
            userManager.Save((s) => s.PowerUnit = powerUnit);
            Analytics.UpdatePowerUnit(powerUnit);
        }
        public void UpdateAutoPause(bool enable)
        {
            userManager.Save((s) => s.RouteAutoPause = enable);
            Analytics.UpdateAutoPause(enable);
        }
        public void UpdateRiderCameraDistance(RiderCameraDistance distance)
        {
            userManager.Save((s) => s.RiderCameraDistance = distance);
            Analytics.UpdateRiderCameraDistance(distance);
        }
        public void UpdateShowDetailAltitudeChart(bool enabled)
        {
            userManager.Save((s) => s.ShowAltitudeDetail = enabled);
            Analytics.UpdateShowDetailAltitudeChart(enabled);
        }
        public void UpdateShowNearbyList(bool enabled)
        {
            userManager.Save((s) => s.ShowNearbyRiders = enabled);
            Analytics.UpdateShowNearbyRiders(enabled);
        }
        public void UpdateShowSplitInfo(bool enabled)
        {
            userManager.Save((s) => s.ShowSplitInfo = enabled);
            Analytics.UpdateShowSplitInfo(enabled);
        }
        public void UpdateVideoQuality(int index)
        {
            // A negative index falls back to 720; a non-negative index must be inside
            // videoQualities.
            var quality = index < 0 ? 720 : videoQualities[index];
            // Returns before saving, publishing or logging analytics when the value is unchanged,
            // so reselecting the same item has no effect.
            if (appSettingsManager.Load().VideoQuality == quality)
            {
                return;
            }

            appSettingsManager.Save((s) => s.VideoQuality = quality);
            messenger.PublishOnUIThread(new VideoQualityChangedMessage(quality));
            Analytics.UpdateVideoQuality(index);
        }
        public void ShowUpdateLanguageDialog(int index)
        {
            // Ignored until Initialize(UserSettingsData) has set isInitialized, which comes after
            // the point in Start where SetSelectedLanguage fills the dropdown.
            if (!isInitialized)
            {
                return; 
            }

            var lang = GetLangForIndex(index);
            // Choosing the language that is already active does nothing.
            if (lang == i18n.Lang)
            {
                return;
            }

            Analytics.ChangeLanguage(index);

            var dialog = ScreenController.ShowLanguageDialog();
            // Confirming applies the language through UpdateLanguage; the right button resets the
            // dropdown to the language saved in app settings.
            dialog.MainButtonClickAction = () => UpdateLanguage(index);
            dialog.RightButtonClickAction = () => SetSelectedLanguage(appSettingsManager.Load());
            dialog.SetLanguage(I18n.Instance.SupportedLangLongs[index]);

            Analytics.ChangeLanguageDialog(index);
        }
        private void SetSelectedLanguage(AppSettingsData settings)
        {
            view.SetLanguageItems(SupportedLanguagesLong);

            var lang = settings.Lang;
            // A saved language not in SupportedLanguages selects index 0.
            var langIndex = Array.IndexOf(SupportedLanguages, lang);
            if (langIndex == -1)
            {
                langIndex = 0;
            }
            view.SetLanguageSelectedItem(langIndex);
        }
        private void UpdateLanguage(int index)
        {
            var lang = GetLangForIndex(index);
            if (lang == i18n.Lang)
            {
                return;
            }

            Analytics.ChangeLanguage(index);

            // Applies the language to I18n, saves it, then announces it with
            // SelectedLanguageChangedMessage on the current thread, unlike the UI-thread publishes
            // elsewhere here.
            i18n.SetLang(lang);
            appSettingsManager.Save((s) => s.Lang = lang);
            messenger.PublishOnCurrentThread(new SelectedLanguageChangedMessage(lang));
        }
        private string GetLangForIndex(int index)
        {
            // Out-of-range indexes, including -1, map to I18n's default language.
            if (index < 0 || index >= SupportedLanguages.Length)
            {
                return i18n.DefaultLang;
            }

            return SupportedLanguages[index];
        }

        public void UpdateDrafting(DraftingDisplayUnit displayUnit)
        {
            userManager.Save((s) => s.DraftingDisplayUnit = displayUnit);
            Analytics.UpdateDraftingUnit(displayUnit);
        }
        public void UpdateGraphicsQuality(int quality)
        {
            // An unchanged quality returns early, so there is no save, message or analytics call.
            if(appSettingsManager.Load().GraphicsQuality == quality)
            {
                return;
            }

            appSettingsManager.Save((s) => s.GraphicsQuality = quality);
            messenger.PublishOnUIThread(new GraphicsQualityChangedMessage(quality));
            Analytics.UpdateGraphicsQuality(quality);
        }
        public void UpdateRealityLevel(int index)
        {
            var user = userManager.GetSettings();
            if (user.RaceMode)
            {
                return;
            }

            // A negative index falls back to reality level 1, and the result is compared with the
            // stored level before saving.
            var realityLevel = index < 0 ? 1 : UserSettingsData.RealityLevels[index];
            if (user.RealityLevel == realityLevel)
            {
                return;
            }

            userManager.Save((s) => s.RealityLevel = realityLevel);
            Analytics.UpdateRealityLevel(index);
        }
        public void UpdateEnableSounds(bool enable)
        {
            appSettingsManager.Save((s) => s.SoundsEnabled = enable);
            // Besides saving, applies the change at once to the SoundsController found in the
            // scene.
            UnityEngine.Object.FindObjectOfType<SoundsController>().SetEnabled(enable);
            Analytics.UpdateSounds(enable);
        }
        public void UpdateAllowPanorama(bool enable)
        {
            userManager.Save((s) => s.AllowPanorama = enable);
        }

        public void UpdateEnableWarmUp(bool enable)
        {
            userManager.Save((s) => s.WarmUpEnabled = enable);
        }

        public void UpdateEnableCoolDown(bool enable)
        {
            userManager.Save((s) => s.CoolDownEnabled = enable);
        }

        private string[] GetPowerUnitItems()
        {
            return new[]
            {
                I18n.Settings.Get("settingsPowerUnitItemWattkg"),
                I18n.Settings.Get("settingsPowerUnitItemFtp"),
            };
        }
        private string[] GetRiderCameraDistanceItems()
        {
            return new[]
            {
                I18n.Settings.Get("settingsRiderCameraDistanceItemMe"),
                I18n.Settings.Get("settingsRiderCameraDistanceItemNear"),
                I18n.Settings.Get("settingsRiderCameraDistanceItemFar"),
            };
        }
        private string[] GetGraphicsQualityItems()
        {
            return new[]
            {
                I18n.Settings.Get("settingsGraphicsQualityItemLow"),
                I18n.Settings.Get("settingsGraphicsQualityItemNormal"),
                I18n.Settings.Get("settingsGraphicsQualityItemHigh"),
            };
        }
        private string[] GetVideoQualityItems()
        {
            // Labels are the raw quality numbers, in the order of videoQualities.
            return videoQualities.Select((f) => f.ToString()).ToArray();
        }
        private static string[] GetRealityLevelItems()
        {
            // Uses the same percent format as the UI scale labels, e.g. a level of 1 shows as
            // "100%".
            return UserSettingsData.RealityLevels.Select((f) => (f * 100).ToString() + "%").ToArray();
        }
        private static string[] GetDraftingItems()
        {
            // Labels follow the order of DraftingDisplayUnitsVales, the table that Initialize
            // looks the stored unit up in.
            return UserSettingsData.DraftingDisplayUnitsVales.Select((v) => v.HumanReadableValue()).ToArray();
        }

        public void SetUseGlobalBike(bool useGlobalBike)
        {
            if (CanChangeBikeSource)
            {
                appSettingsManager.Save(a => a.UseGlobalBike = useGlobalBike);

                // Switches where device sets are stored: the global DAO when enabled and the
                // per-user one otherwise; the cast gives the conditional a common IDeviceSetsDao
                // type.
                var dao = useGlobalBike ? IoC.Get<GlobalDeviceSetsDao>() : (IDeviceSetsDao)IoC.Get<UserDeviceSetsDao>();
                deviceSetManager.SetStorage(dao);
            }
        }

        public void SetSimulatorEnabled(bool enable)
        {
            if (deviceSetManager != null)
            {
                deviceSetManager.UseSimulators = enable;
            }
        }

        public void SetShowRouteHash(bool enable)
        {
            userManager.Save((s) => s.ShowRouteHash = enable);
        }

        private static string[] GetSimulatorPowerValuesItems()
        {
            return UserSettingsData.SimulatorPowerValues.Select(v => v.ToString()).ToArray();
        }

        /// <summary>
        /// The index must be inside SimulatorPowerValues; UpdateSimulatorPower passes the dropdown
        /// index straight in.
        /// </summary>
        private static int GetSimulatorPowerFromIndex(int index)
        {
            return UserSettingsData.SimulatorPowerValues[index];
        }

        private static int GetSimulatorIndexFromPower(int value)
        {
            return Array.IndexOf(UserSettingsData.SimulatorPowerValues, value);
        }

        public void UpdateSimulatorPower(int powerValueIndex)
        {
            deviceSetManager.SimulatorPower = GetSimulatorPowerFromIndex(powerValueIndex);
        }
    }
}
