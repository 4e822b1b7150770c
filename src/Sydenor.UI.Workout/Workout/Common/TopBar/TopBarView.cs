/*
 * Builds the 96 px workout top bar: breadcrumb, sensor strip, a hidden buy button, a user button
 * with name and avatar, a one-pixel line and an activity indicator. SetUser looks up the avatar in
 * MediaCache by URL. The cache's ItemRefreshed event replaces the avatar whenever it reports the
 * same URL. That handler is attached in Awake and detached in OnDestroy. The TopBarViewController
 * added in Awake provides the click handlers and calls SetUser in its Start.
 */
using System;
using Sydenor.Backend.Http;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.UserProfile;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class TopBarView : UIView
    {
        public const int DefaultHeight = 96;

        private SensorsView sensorsView;
        private BreadcrumbNavigationView breadCrumbNavigationView;
        private UIButton buyButton;
        private UIButton userButton;
        private UIView shadowView;
        private TopBarActivityIndicatorView activityIndicatorView;
        private TopBarViewController controller;
        private string avatarUrl;

        protected override void Awake()
        {
            base.Awake();

            controller = AddComponent<TopBarViewController>();
            // The handler is on a static event, so the cache keeps a reference to this view until
            // OnDestroy removes the handler.
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }

        protected override void Initialize()
        {
            base.Initialize();

            Height = DefaultHeight;
            BackgroundColor = Colors.Workouts.Background;

            // The breadcrumb and the sensor strip are both sized to the whole bar in
            // LayoutChildren, so they overlap.
            breadCrumbNavigationView = Create<BreadcrumbNavigationView>(transform);
            sensorsView = Create<SensorsView>(transform);

            buyButton = ButtonFactory.Workouts.CreateImperialRed(transform,
                I18n.Workout.Get("buy").ToUpper(),
                null,
                ButtonSize.Small, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
            buyButton.OnClick.AddListener(controller.Buy);
            // The buy button is hidden at creation, and nothing in this class shows it.
            buyButton.Hidden = true;

            userButton = Create<UIButton>(transform, "userButton");
            userButton.BackgroundColor = Colors.Clear;
            // MinWidth keeps the button clickable even with an empty name and no avatar.
            userButton.MinWidth = 44;
            userButton.LeftInset = 0;
            userButton.RightInset = 0;
            userButton.Space = 16;
            userButton.Label.Color = Colors.Workouts.White;
            userButton.Label.Font = Fonts.Workouts.Roboto700;
            userButton.Label.FontSize = 20;
            userButton.OnClick.AddListener(controller.ShowUserSettingsScreen);
            userButton.AddComponent<MouseOverPointer>();

            shadowView = Create<UIView>(transform, "shadowView");
            // This is a 1 px White16 line, placed at the bar's height in LayoutChildren.
            shadowView.BackgroundColor = Colors.Workouts.White16;
            shadowView.Height = 1;

            activityIndicatorView = Create<TopBarActivityIndicatorView>(transform);
            activityIndicatorView.Height = 1;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
        }

        public void ShowActivityIndicator()
        {
            activityIndicatorView.StartActivity();
        }

        public void HideActivityIndicator()
        {
            activityIndicatorView.StopActivity();
        }

        public void SetUser(string name, string avatarUrl)
        {
            // The URL is stored so later cache refreshes can be matched to it. Whatever the cache
            // holds for it now is shown straight away.
            this.avatarUrl = avatarUrl;
            userButton.Text = name;
            var data = MediaCache.Get(avatarUrl);
            UpdateUserAvatar(data);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            breadCrumbNavigationView.Size = Size;
            breadCrumbNavigationView.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);

            sensorsView.Size = Size;
            sensorsView.Layout(0f, 0f, 0f, 0f, 0, 0, 0, 0);

            // With no avatar the image size is zero, so the button sizes to its text alone.
            // SetPreferredWidth must come after this line so the width includes the 40×40 image
            // when there is one.
            userButton.Image.Size = userButton.Icon != null ? new Vector2(40, 40) : new Vector2(0, 0);
            userButton.SetPreferredWidth();
            userButton.CenterY = Height / 2;
            // The user button sits 32 px from the right edge, with the buy button 16 px to its
            // left.
            userButton.Right = Width - 32;

            buyButton.CenterY = userButton.CenterY;
            buyButton.Right = userButton.Left - 16;

            shadowView.Width = Width;
            shadowView.Position = new Vector2(0, Height);

            activityIndicatorView.Width = Width;
            activityIndicatorView.Left = 0;
            activityIndicatorView.Bottom = Height;
        }

        private void UpdateUserAvatar(byte[] data)
        {
            userButton.Icon = UIUtils.CreateSprite(data);
            NeedsLayoutChildren = true;
        }

        private void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            // Refreshes for other URLs are ignored; only the URL from the most recent SetUser call
            // is matched.
            if (e.Url == avatarUrl)
            {
                UpdateUserAvatar(e.Data);
            }
        }
    }
}
