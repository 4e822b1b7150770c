/*
 * Builds the shared layout of the user profile screen and exposes setters that its controller uses
 * to fill it. Awake attaches a UserProfileScreenController, and Initialize creates the shared
 * widgets. The title, info block and model view come from abstract factory methods that the
 * desktop and mobile subclasses implement. The controller fills the screen once at start and later
 * calls the model setters when user data or the bike device set changes. LayoutChildren positions
 * the shared widgets, and subclasses adjust sizes and positions after it runs.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    /// <summary>
    /// Base class for screens that display information about the logged in user.
    /// </summary>
    public abstract class UserProfileScreenBase : ScreenWithBackground
    {
        protected TitleViewBase Title;

        protected UIButton editModelButton;

        /// <summary>
        /// The controller is created in Awake. Button listeners in Initialize bind to it, and
        /// subclasses read its CurrentSportProfile when choosing a model view.
        /// </summary>
        protected UserProfileScreenController controller;
        
        /// <summary>
        /// Information view block.
        /// </summary>
        public UserInfoViewBase UserInfo { get; private set; }

        /// <summary>
        /// Completed badges view.
        /// </summary>
        public UserCompletedChallengesView UserCompletedChallenges { get; private set; }

        /// <summary>
        /// Button that user clicks on to see all badges.
        /// </summary>
        public UIButton AllBadgesButton { get; private set; }

        /// <summary>
        /// Progress bar of the career level.
        /// </summary>
        public CareerProgressView CareerProgress { get; private set; }

        /// <summary>
        /// Career level.
        /// </summary>
        public UILabel CareerLevelLabel { get; private set; }

        /// <summary>
        /// Career level logo.
        /// </summary>
        public UICachedRawImageView CareerLevelLogo { get; private set; }

        /// <summary>
        /// View that displays a model of the logged-in user.
        /// </summary>
        public BaseModelView ModelView { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            controller = this.AddComponent<UserProfileScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;
            
            CareerLevelLogo = UIRect.Create<UICachedRawImageView>(transform, nameof(CareerLevelLogo));
            CareerLevelLogo.Size = new Vector2(445, 50);
            
            // The concrete title, info and model view types are supplied by the platform subclass
            // through these factory calls.
            Title = CreateTitleView();
            Title.SetTitle(I18n.Other.Get("userProfileTitle"));
            Title.CloseButtonAction = Close;
            // Selecting the close button gives keyboard or gamepad input a starting point.
            Title.CloseButton.ButtonComponent.Select();

            UserInfo = CreateUserInfoView();

            UserCompletedChallenges = UIRect.Create<UserCompletedChallengesView>(transform);

            AllBadgesButton = ButtonFactory.CreateDarkGray(transform, I18n.Other.Get("btnAllBadges"));
            AllBadgesButton.name = "AllBadgesButton";
            AllBadgesButton.OnClick.AddListener(controller.ShowAllBadges);

            // Subclasses choose a rider or runner model here from the controller's sport profile,
            // which the controller reads in its own Awake.
            ModelView = CreateModelView();

            editModelButton = ButtonFactory.CreateBlue(transform, I18n.Other.Get("btnEditModel"));
            editModelButton.name = "editModelButton";
            editModelButton.OnClick.AddListener(controller.ShowModelSetupScreen);

            CareerProgress = UIRect.Create<CareerProgressView>(transform);
            CareerProgress.Size = new Vector2(314f, 12);

            CareerLevelLabel = LabelFactory.Create(transform, 25);
            CareerLevelLabel.name = nameof(CareerLevelLabel);
            CareerLevelLabel.Size = new Vector2(314f, 34);
            CareerLevelLabel.Alignment = TextAnchor.MiddleLeft;
            
            // These widgets are moved to local z -2000, the same depth the desktop subclass gives
            // its navigation. CareerLevelLogo, AllBadgesButton and ModelView keep their default
            // depth.
            UpdateLocalZ(CareerLevelLabel, -2000);
            UpdateLocalZ(editModelButton, -2000);
            UpdateLocalZ(CareerProgress, -2000);
            UpdateLocalZ(Title, -2000);
            UpdateLocalZ(UserInfo, -2000);
            UpdateLocalZ(UserCompletedChallenges, -2000);
        }

        /// <summary>
        /// Sets the model's gender.
        /// </summary>
        public void SetModelGender(UserGender gender)
        {
            ModelView.SetGender(gender);
        }

        /// <summary>
        /// Sets the model's sking color.
        /// </summary>
        public void SetModelSkinColor(Color color)
        {
            ModelView.SetSkinColor(color);
        }

        /// <summary>
        /// Sets the model's jersey.
        /// </summary>
        public void SetModelJersey(int jerseyId)
        {
            ModelView.SetJersey(jerseyId);
        }

        /// <summary>
        /// Sets the model's jersey color.
        /// </summary>
        public void SetModelJerseyColor(Color color)
        {
            ModelView.SetJerseyColor(color);
        }

        /// <summary>
        /// Sets the model's bike.
        /// </summary>
        public void SetModelBike(BikeType bikeType)
        {
            // Only rider models carry a bike, so for any other model view this call does nothing.
            if (ModelView is RiderModelView riderModelView)
            {
                riderModelView.SetBike(bikeType);
            }
        }

        /// <summary>
        /// Sets the career level.
        /// </summary>
        public void SetCareerLevel(UserData user)
        {
            var userCareer = user.Career;

            // The success flag is ignored, so whatever value TryGetCareerLevelColor writes to the
            // out parameter is used as is.
            user.TryGetCareerLevelColor(out var careerLevelColor);

            CareerProgress.Set(userCareer.LevelsCount, userCareer.Order, careerLevelColor);
            CareerLevelLabel.Text = userCareer.Name;
            CareerLevelLabel.Color = careerLevelColor;
            CareerLevelLogo.Url = userCareer.LogoHorizontalUrl;
        }

        /// <summary>
        /// Sets the information about the logged in user.
        /// </summary>
        public void SetUserInfo(UserData user)
        {
            // The jersey color arrives as a hex string and is parsed here. The info view gets the
            // career's vertical logo, while CareerLevelLogo uses the horizontal one.
            var jerseyColor = Utils.ColorUtils.FromHex(user.JerseyColor);
            UserInfo.Set(user.Username, user.Email, user.AvatarUrl, jerseyColor, user.Career.LogoVerticalUrl, user.Weight, user.Height, user.Ftp, user.UnitSystem, user.Subscription);
            // Edits made in the info view only record pending values in the controller; those
            // values are written to the user when the screen closes.
            UserInfo.WeightChangedAction = controller.SetWeight;
            UserInfo.HeightChangedAction = controller.SetHeight;
            UserInfo.FtpChangedAction = controller.SetFtp;
        }

        /// <summary>
        /// Inits the model with given parameters.
        /// </summary>
        public void InitModel(UserGender gender, Color skinColor, Color jerseyColor, int jerseyId, BikeType bikeType)
        {
            // A rider model is also given the bike type, while other models are initialized
            // without it.
            if (ModelView is RiderModelView riderModelView)
            {
                riderModelView.Initialize(gender, skinColor, jerseyColor, jerseyId, bikeType);
            }
            else
            {
                ModelView.Initialize(gender, skinColor, jerseyColor, jerseyId);
            }
        }

        /// <summary>
        /// Creates an information view about the logged-in user.
        /// </summary>
        protected abstract UserInfoViewBase CreateUserInfoView();

        /// <summary>
        /// Creates a model for the logged-in user.
        /// </summary>
        protected abstract BaseModelView CreateModelView();

        protected abstract TitleViewBase CreateTitleView();

        /// <summary>
        /// Sets the completed challenge badges for the logged-in user.
        /// </summary>
        public virtual void SetChallengeBadges(List<ChallengeData> challenges)
        {
            // With four or fewer completed challenges, the all-badges button is hidden; this
            // method only ever hides it.
            if (challenges.Count <= 4)
            {
                AllBadgesButton.Active = false;
            }
            
            // Badges are added newest first, ordered by each challenge's DateFrom.
            foreach (var challenge in challenges.OrderByDescending(c => c.DateFrom))
            {
                UserCompletedChallenges.AddChallengeBadge(challenge.LogoUrl);
            }
        }

        /// <summary>
        /// Keeps the current x and y and replaces only the local z.
        /// </summary>
        private void UpdateLocalZ(UIRect rect, float newZ)
        {
            rect.transform.localPosition = new Vector3(
                rect.transform.localPosition.x,
                rect.transform.localPosition.y,
                newZ);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title spans the full screen width along the top.
            Title.Width = Width;
            Title.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
            
            UserInfo.Size = new Vector2(447, 394);
            // The info block sits directly below the title, and the badge strip starts 80 units
            // below the info block. For example, a 60-unit title plus the 394-unit info block plus
            // 80 puts the strip 534 units from the top.
            UserInfo.Layout(0.5f, 0f, 1f, 0f, 0f, Title.Height, 20, 0);

            UserCompletedChallenges.Size = new Vector2(447, 90);
            UserCompletedChallenges.Layout(0.5f, 0f, 1f, 0f, 0f, Title.Height + UserInfo.Height + 80, 20, 0);

            // The all-badges button is centered on the badge strip and placed 40 units past the
            // strip's bottom edge.
            AllBadgesButton.CenterX = UserCompletedChallenges.CenterX;
            AllBadgesButton.Top = UserCompletedChallenges.Bottom + 40;
            
            editModelButton.Layout(1f, 1f, 1f, 1f, 0f, 0f, 54f, 59f);
            CareerLevelLabel.Layout(0.5f, 0f, 1f, 0f, 0, Title.Height + 104, 286, 0);
            // The progress bar takes its position from the career label, so it must be placed
            // after the label's layout. It is left-aligned with the label and sits 10 units below
            // it.
            CareerProgress.Left = CareerLevelLabel.Left;
            CareerProgress.Top = CareerLevelLabel.Bottom + 10;
            ModelView.Layout(0.5f, 0f, 0f, 0f, 116, 125, 0, 0);
            
            CareerLevelLogo.Layout(0.5f, 0f, 0f, 0f, 22, 195, 0, 0);
        }
    }
}
