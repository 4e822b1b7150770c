/*
 * Shows the logged user as a rounded dashboard tile, with the avatar on the left and the settings
 * button on the right. Name, career and subscription labels are stacked between the avatar and the
 * button. SetUserData and SetSubscription fill the tile and request a relayout. A click on the
 * settings button is passed on through the SettingsButtonClicked event.
 */
using System;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.User
{
    /// <summary>
    /// Tile of the logged user on the dashboard: avatar with the career level, name, career and subscription, and
    /// the settings button.
    /// </summary>
    public class UserView : UIView
    {
        private const string SettingsIcon = "Images/Icons/menu-inride-settings";
        /// <summary>
        /// The avatar is a square this many units wide.
        /// </summary>
        private const float AvatarSize = 76f;

        private AvatarWithCareerView avatar;
        private UILabel nameLabel;
        private UILabel careerLabel;
        private UILabel subscriptionLabel;

        /// <summary>
        /// Raised when the settings button is clicked; nothing happens if there are no subscribers.
        /// </summary>
        public event Action SettingsButtonClicked;

        public UIButton SettingsButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black80;
            SetCornerRadius(16);
            AddComponent<MouseOverPointer>();

            avatar = Create<AvatarWithCareerView>(transform, "avatar");
            avatar.Size = new Vector2(AvatarSize, AvatarSize);
            avatar.BorderWidth = 4f;
            avatar.ShowCareerLevel = true;

            nameLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            // Long names are cut off vertically but can run past the label horizontally.
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;

            careerLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            careerLabel.name = "careerLabel";
            careerLabel.Color = Colors.LightGray;
            careerLabel.Alignment = TextAnchor.MiddleLeft;

            subscriptionLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            subscriptionLabel.name = "subscriptionLabel";
            subscriptionLabel.Color = Colors.Yellow;
            subscriptionLabel.Alignment = TextAnchor.MiddleLeft;
            // Stays hidden until SetSubscription finds a subscription or a trial.
            subscriptionLabel.Hidden = true;

            SettingsButton = ButtonFactory.CreateTransparent(transform, null, Resources.Load<Sprite>(SettingsIcon), ButtonSize.Plain, ButtonStyle.Round);
            SettingsButton.name = "SettingsButton";
            SettingsButton.AddComponent<MouseOverPointer>();
            SettingsButton.OnClick.AddListener(() => SettingsButtonClicked?.Invoke());
        }

        public void SetUserData(UserData userData)
        {
            // The border takes the user's jersey color, given as a hex string.
            avatar.Url = userData.AvatarUrl;
            avatar.BorderColor = ColorUtils.FromHex(userData.JerseyColor);
            // A user without a career gets a null logo URL and null career text.
            avatar.CareerLogoUrl = userData.Career?.LogoVerticalUrl;

            nameLabel.Text = userData.Username;
            careerLabel.Text = userData.Career?.Name;

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// A subscription takes precedence over a trial; with neither, the label is hidden.
        /// </summary>
        public void SetSubscription(UserSubscriptionData subscription)
        {
            if (UserSubscriptionHelper.HasSubscription(subscription))
            {
                subscriptionLabel.Text = I18n.Dashboard.Get("userSubscriptionPremiumLabel");
                subscriptionLabel.Hidden = false;
            }
            else if (UserSubscriptionHelper.HasTrial(subscription))
            {
                subscriptionLabel.Text = I18n.Dashboard.Get("userSubscriptionTrialLabel");
                subscriptionLabel.Hidden = false;
            }
            else
            {
                subscriptionLabel.Hidden = true;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Places the labels in the space between the avatar and the settings button.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            avatar.Layout(0, 0.5f, 0, 0.5f, 10, 0, 0, 0);

            SettingsButton.Layout(1, 0.5f, 1, 0.5f, 0, 0, 10, 0);

            // For example, an avatar 10 from the left and 76 wide has its right edge at 86, so
            // labels start at 102. With the settings button's left edge at 400, the labels get
            // 288.
            float labelsLeft = avatar.Right + 16;
            float labelsWidth = SettingsButton.Left - 10 - labelsLeft;

            nameLabel.TrimSize(labelsWidth);
            nameLabel.Left = labelsLeft;
            nameLabel.Top = 10;

            careerLabel.TrimSize(labelsWidth);
            careerLabel.Left = labelsLeft;
            careerLabel.Top = nameLabel.Bottom + 2;

            subscriptionLabel.TrimSize(labelsWidth);
            subscriptionLabel.Left = labelsLeft;
            // The subscription label is placed even while hidden.
            subscriptionLabel.Top = careerLabel.Bottom + 2;
        }
    }
}
