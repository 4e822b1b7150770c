/*
 * Loads the logged-in user's data into the profile screen and keeps the rider or runner model in
 * sync with it. Awake resolves the managers from the IoC container and reads the selected sport
 * profile that the screen uses to choose its model view. Start fills the screen and subscribes to
 * bike device-set changes, and OnDestroy unsubscribes. Weight, height and FTP edits are only held
 * in nullable fields and are saved together when the screen closes. Device-set changes and both
 * user messages refresh the model and career level.
 */
using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using SportProfile = Sydenor.Backend.User.Settings.SportProfile;

namespace Sydenor.UI.UserProfile
{
    public class UserProfileScreenController : BaseScreenController, 
        Caliburn.Micro.IHandle<UserDataChangedMessage>,
        Caliburn.Micro.IHandle<UserRefreshedMessage>
    {
        private IUserManager userManager;

        private IChallengeManager challengeManager;

        private DeviceSetManager deviceSetManager;

        private UserProfileScreenBase screen;

        /// <summary>
        /// These fields hold pending edits, with null meaning unchanged. SaveChanges applies them
        /// when the screen closes.
        /// </summary>
        private int? changedUserHeight;

        private float? changedUserWeight;

        private int? changedUserFtp;

        public UserProfileScreenAnalytics Analytics { get; } = new UserProfileScreenAnalytics();

        public SportProfile CurrentSportProfile { get; private set; }

        /// <summary>
        /// Falls back to Unspecified when there is no bike device set.
        /// </summary>
        private BikeType BikeType => deviceSetManager.BikeDeviceSet?.BikeType ?? BikeType.Unspecified;

        /// <summary>
        /// Reads from the user manager on every access rather than caching the user.
        /// </summary>
        private UserData LoggedUser => userManager.GetUser();

        protected override void Awake()
        {
            base.Awake();

            SetCrashHandlerScreenName("user_profile");

            userManager = Caliburn.Micro.IoC.Get<IUserManager>();
            challengeManager = Caliburn.Micro.IoC.Get<IChallengeManager>();
            deviceSetManager = Caliburn.Micro.IoC.Get<DeviceSetManager>();
            screen = GetComponent<UserProfileScreenBase>();
            // This value must be set before the screen creates its model view, because
            // CreateModelView reads it.
            CurrentSportProfile = userManager.GetSettings().SelectedSportProfile;
        }

        protected override void Start()
        {
            base.Start();

            var user = LoggedUser;

            if (!user.EmailVerified)
            {
                FlashMessageFactory
                    .CreateWarning(I18n.Other.Get("userProfileEmailNotVerified"),
                        PeldaRia.UI.FlashMessage.FlashMessageLocation.Bottom, 6)
                    .Show();
            }

            InitModel(user);
            screen.SetUserInfo(user);

            // Only completed challenges become badges.
            var challenges = challengeManager.GetChallenges().Where(c => c.IsCompleted).ToList();
            screen.SetChallengeBadges(challenges);

            screen.SetCareerLevel(user);

            var bikeDeviceSet = deviceSetManager.BikeDeviceSet;

            if (bikeDeviceSet != null)
            {
                // Keeps the model's bike in sync with the connected bike device set; OnDestroy
                // removes the handler again.
                bikeDeviceSet.DeviceSetChanged += BikeDeviceSet_DeviceSetChanged;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            var bikeDeviceSet = deviceSetManager.BikeDeviceSet;

            if (bikeDeviceSet != null)
            {
                bikeDeviceSet.DeviceSetChanged -= BikeDeviceSet_DeviceSetChanged;
            }
        }

        public void ShowModelSetupScreen()
        {
            var setupScreen = ModelSetupScreenBase.CreateScreen();
            // Color changes made on the setup screen update the avatar background in the info
            // view.
            setupScreen.Controller.UserColorChange = screen.UserInfo.UpdateAvatarBackground;
            ScreensController.Push(setupScreen); 
        }

        public void SetWeight(float? weight)
        {
            // A null value is stored as is, which the save step treats as no change.
            changedUserWeight = weight;
            Analytics.WeightEdits();
        }

        public void SetHeight(int? height)
        {
            changedUserHeight = height;
            Analytics.HeightEdits();
        }

        public void SetFtp(int? ftp)
        {
            changedUserFtp = ftp;
            Analytics.FtpEdits();
        }

        public void ShowAllBadges()
        {
            UnityEngine.Application.OpenURL(SydenorUris.GetUrlForUserDetail(LoggedUser.Username));
        }

        public override void OnClose()
        {
            base.OnClose();
            SaveChanges();
        }

        private void SaveChanges()
        {
            userManager.SaveIf(u =>
            {
                // With no pending edit, the lambda returns false and analytics are not sent.
                if (!changedUserWeight.HasValue && !changedUserHeight.HasValue && !changedUserFtp.HasValue)
                {
                    return false;
                }

                // Any field that is still null keeps the user's current value.
                u.Weight = changedUserWeight ?? u.Weight;
                u.Height = changedUserHeight ?? u.Height;
                u.Ftp = changedUserFtp ?? u.Ftp;
                Analytics.Send();

                return true;
            });
        }

        private void InitModel(UserData user)
        {
            var skinColor = Utils.ColorUtils.FromHex(user.SkinColor);
            var jerseyColor = Utils.ColorUtils.FromHex(user.JerseyColor);

            screen.InitModel(user.Gender, skinColor, jerseyColor, user.JerseyId, BikeType);
        }

        /// <summary>
        /// Unlike InitModel, this re-reads the current user and updates each model property and the
        /// career level in place.
        /// </summary>
        private void UpdateModel()
        {
            var user = LoggedUser;
            var skinColor = Utils.ColorUtils.FromHex(user.SkinColor);
            var jerseyColor = Utils.ColorUtils.FromHex(user.JerseyColor);

            screen.SetModelJerseyColor(jerseyColor);
            screen.SetModelSkinColor(skinColor);
            screen.SetModelJersey(user.JerseyId);
            screen.SetModelGender(user.Gender);
            screen.SetCareerLevel(user);
            screen.SetModelBike(BikeType);
        }

        private void BikeDeviceSet_DeviceSetChanged(object sender, BaseDeviceSet e)
        {
            // Events and messages can arrive after the component is destroyed, and this check
            // keeps them from touching the screen. The two message handlers below use the same
            // guard.
            if (IsDestroyed)
            {
                return;
            }
            
            UpdateModel();
        }

        void Caliburn.Micro.IHandle<UserDataChangedMessage>.Handle(UserDataChangedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            UpdateModel();
        }

        void Caliburn.Micro.IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            UpdateModel();
        }
    }
}
