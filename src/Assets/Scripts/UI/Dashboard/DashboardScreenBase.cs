/*
 * Builds and drives the shared dashboard screen. Awake attaches a DashboardScreenController, and
 * Initialize creates the background, altitude chart, menu, subscription and workout buttons,
 * toggle bars, current-values panel, user panel, Content container, dialog layer and waiting
 * indicator, wiring their events to controller actions. Route dashboards placed under Content are
 * hooked to the controller through ConnectRouteDashboardController. Update fades the background
 * toward a target alpha each frame, and LayoutChildren positions the elements and marks the layout
 * complete one frame later. The controller's selected sport profile decides the title, the
 * current-values panel, the workout button and the subscription button text.
 */
using System;
using System.Collections;
using Caliburn.Micro;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Analytics.GoogleAnalytic;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.User;
using Sydenor.UI.Dashboard.VirtualPartners;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Subscription;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.UI.ToggleBar;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard
{
    /// <summary>
    /// Abstract, so only subclasses are instantiated. The virtual members ShowRouteDashboard,
    /// ShowEventDashboard, NumberOfDialogsChanged, UpdateNavigation and the waiting-indicator
    /// methods are the hooks they can override.
    /// </summary>
    public abstract class DashboardScreenBase : BaseScreen
    {
        public UIRawImage BackgroundImage { get; private set; }
        public UIRect Content { get; private set; }
        public UIButton SubscriptionButton { get; private set; }
        public UIToggleBar TrainingTypeToggleBar { get; private set; }
        public UIToggleBar SportProfileToggleBar { get; private set; }
        public UIButton WorkoutButton { get; private set; }

        protected DashboardScreenController Controller { get; set; }

        /// <summary>
        /// True only from the frame after the latest LayoutChildren call. Each new layout pass
        /// resets it to false.
        /// </summary>
        public bool DashboardLayoutComplete { get; private set; }

        /// <summary>
        /// Recomputed in every Update from the toggle selection and map state, so a value assigned
        /// from outside is overwritten on the next frame.
        /// </summary>
        public float TargetBackgroundAlpha { get; set; }

        public Transform CurrentView
        {
            get;
            protected set;
        }

        private DashboardAltitudeChartView altitudeChart;

        private GoogleAnalytics googleAnalytics;
        protected UserView userView;
        protected CurrentValuesViewBase currentValuesView;
        protected UIWaitingIndicatorView startIndicator;

        protected UIButton menuButton;
        protected DialogsView dialogsView;

        /// <summary>
        /// Follows the controller's sport profile. Any profile other than Cycling yields the
        /// running label, upper-cased.
        /// </summary>
        public override string DisplayName =>
            Controller.SelectedSportProfile == SportProfile.Cycling ? I18n.General.Get("cyclingLabel").ToUpper() : I18n.General.Get("runningLabel").ToUpper();

        /// <summary>
        /// Controller is attached as a component on this object. Initialize and most other members
        /// dereference it, so it must exist before they run.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            googleAnalytics = IoC.Get<GoogleAnalytics>();
            Controller = AddComponent<DashboardScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundImage = UIRect.Create<UIRawImage>(transform, "BackgroundImage");
            // The `as` cast leaves the texture null if the resource is missing or is not a
            // Texture.
            BackgroundImage.Texture = Resources.Load("Images/Backgrounds/background_login") as Texture;

            altitudeChart = UIRect.Create<DashboardAltitudeChartView>(transform);
            // Shares the chart's own controller with the screen controller.
            Controller.AltitudeChartController = altitudeChart.Controller;

            menuButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>("Images/Icons/b-icon-menu"), ButtonSize.Plain, ButtonStyle.Round);
            // Halves the icon's native size, e.g. a 64x64 sprite is shown at 32x32.
            menuButton.Image.Size = menuButton.Image.NativeSize / 2f;
            menuButton.name = "menuButton";
            menuButton.OnClick.AddListener(Controller.ShowMenu);

            SubscriptionButton = ButtonFactory.CreateYellow(transform, null, null, ButtonSize.Plain, ButtonStyle.Plain);
            SubscriptionButton.name = "SubscriptionButton";
            // Starts hidden. SetSubscription later decides whether the button appears and what it
            // says.
            SubscriptionButton.Hidden = true;

            WorkoutButton = ButtonFactory.CreateBlack(transform, I18n.Dashboard.Get("workoutButton"), Resources.Load<Sprite>("Images/Icons/new"), ButtonSize.Plain, ButtonStyle.Plain);
            WorkoutButton.name = "WorkoutButton";
            // ColorBlock is a struct, so it is copied, edited and assigned back. The highlighted
            // and selected states stay black instead of taking the default tint.
            var colorBlock = WorkoutButton.ButtonComponent.colors;
            colorBlock.highlightedColor = Colors.Black;
            colorBlock.selectedColor = Colors.Black;
            WorkoutButton.ButtonComponent.colors = colorBlock;
            WorkoutButton.Image.Size = new Vector2(35, 18);
            WorkoutButton.Image.Color = Colors.Workouts.Malachite;
            WorkoutButton.LeftInset = 16;
            WorkoutButton.RightInset = 16;
            WorkoutButton.SetPreferredWidth();
            // Half-height radius in the first and last components only. The toggle bar gets it in
            // the middle two, so the two shapes complement each other when placed side by side.
            WorkoutButton.CornerRadius = new Vector4(WorkoutButton.Height / 2, 0, 0, WorkoutButton.Height / 2);
            WorkoutButton.OnClick.AddListener(Controller.ShowWorkouts);

            TrainingTypeToggleBar = ToggleBarFactory.Create(transform, new[] { I18n.Dashboard.Get("trainingTypeRoute"), I18n.Dashboard.Get("trainingTypeEvent") });
            TrainingTypeToggleBar.name = "TrainingTypeToggleBar";
            // ChangeTrainingType casts this index straight to DashboardTrainingType, so the label
            // order here must match that enum.
            TrainingTypeToggleBar.SelectedIndex = 0;
            TrainingTypeToggleBar.Inset = 24;
            TrainingTypeToggleBar.Width = 200;
            TrainingTypeToggleBar.OnValueChanged.AddListener(ChangeTrainingType);
            TrainingTypeToggleBar.CornerRadius = new Vector4(0, TrainingTypeToggleBar.Height / 2, TrainingTypeToggleBar.Height / 2, 0);
            // Applies workout-button visibility and toggle corners for the current sport profile
            // right away.
            UpdateTrainingTypeToggle();

            // The sport-profile toggle is created only when this build flag is false. Otherwise it
            // stays null, which LayoutChildren checks.
            if (!BuildConfig.IsLorvavoApp)
            {
                SportProfileToggleBar = ToggleBarFactory.Create(transform, new[] { I18n.General.Get("cyclingLabel"), I18n.General.Get("runningLabel") });
                SportProfileToggleBar.name = "SportProfileToggleBar";
                SportProfileToggleBar.Inset = 24;
                SportProfileToggleBar.Width = 228;
                SportProfileToggleBar.OnValueChanged.AddListener(i =>
                {
                    // Index 0 selects Cycling and index 1 selects Running, matching the label
                    // order. Any other index throws.
                    switch (i)
                    {
                        case 0:
                            Controller.SelectedSportProfile = SportProfile.Cycling;
                            break;
                        case 1:
                            Controller.SelectedSportProfile = SportProfile.Running;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                });
            }

            // Uses whatever profile the controller currently holds.
            CreateCurrentValuesView();

            userView = UIRect.Create<UserView>(transform);
            userView.Size = new Vector2(368, 96);
            userView.SettingsButtonClicked += Controller.ShowUserSettings;
            // Opens user settings both from the settings-button event and from a click anywhere on
            // the panel, through the added Button.
            userView.AddComponent<Button>().onClick.AddListener(Controller.ShowUserSettings);

            Content = UIRect.Create<UIRect>(transform, "Content");

            dialogsView = UIRect.Create<DialogsView>(transform);
            dialogsView.AllowsCloseOfOverlay = true;
            dialogsView.RaycastTarget = false;
            // Each change in the number of dialogs reruns navigation setup through the overridable
            // hook.
            dialogsView.NumberOfDialogsChanged = NumberOfDialogsChanged;
            dialogsView.Z = -10000f;

            startIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            startIndicator.Z = -500f;
            startIndicator.SetTarget(this);
        }

        protected virtual void NumberOfDialogsChanged()
        {
            UpdateNavigation();
        }

        public void UpdateDashboardView()
        {
            // Looks up the route dashboard under Content on each call and returns silently when
            // none is present.
            var routeDashboard = Content.GetComponentInChildren<RouteDashboardViewBase>();
            if (routeDashboard == null) return;

            routeDashboard.UpdateView();
        }

        public void UpdateTrainingTypeToggle()
        {
            // When shown, the toggle bar rounds only the corners away from the workout button.
            // When hidden, all four corners get the half-height radius.
            void ShowWorkoutsButton()
            {
                WorkoutButton.Hidden = false;
                TrainingTypeToggleBar.CornerRadius = new Vector4(0, TrainingTypeToggleBar.Height / 2, TrainingTypeToggleBar.Height / 2, 0);
            }

            void HideWorkoutsButton()
            {
                WorkoutButton.Hidden = true;
                TrainingTypeToggleBar.SetCornerRadius(TrainingTypeToggleBar.Height / 2);
            }

            // tvOS builds never show the workout button, whatever the profile.
            if (BuildConfig.IsTvOs)
            {
                HideWorkoutsButton();
                return;
            }
            switch (Controller.SelectedSportProfile)
            {
                case SportProfile.Cycling:
                    ShowWorkoutsButton();
                    break;
                case SportProfile.Running:
                    HideWorkoutsButton();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("SelectedSportProfile");
            }
        }

        /// <summary>
        /// Replaces the panel instead of reusing it. The old one is destroyed, a profile-specific
        /// subclass is created, and layout is requested so the new panel gets positioned.
        /// </summary>
        public void CreateCurrentValuesView()
        {
            if (currentValuesView != null)
            {
                // Unity defers Destroy to the end of the frame, so the old panel still exists for
                // the rest of this frame.
                Destroy(currentValuesView.gameObject);
            }
            switch (Controller.SelectedSportProfile)
            {
                case SportProfile.Cycling:
                    currentValuesView = UIRect.Create<CurrentValuesViewCycling>(transform);
                    break;
                case SportProfile.Running:
                    currentValuesView = UIRect.Create<CurrentValuesViewRunning>(transform);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("SelectedSportProfile");
            }
            // Each new instance needs the trainer-connect action set again.
            currentValuesView.ConnectTrainerAction = Controller.ShowDevicesScreen;
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// Links a route dashboard to the controller: its controller, the start button, the
        /// race-mode toggle, route change and selection actions, the dialog layer and the
        /// virtual-partner tile. The view is then refreshed.
        /// </summary>
        protected virtual void ConnectRouteDashboardController(RouteDashboardViewBase routeDashboard)
        {
            Controller.RouteDashboardController = routeDashboard.Controller;

            var startButton = routeDashboard.StartButton;
            // The button is disabled while the async check runs, so repeated taps cannot start it
            // twice. The finally block re-enables it even when the check throws, unless the button
            // has been destroyed in the meantime.
            startButton.OnClick.AddListener(async () =>
            {
                startButton.Interactable = false;

                try
                {
                    await Controller.CheckAndShowTrainingScreen();
                }
                finally
                {
                    if (!startButton.IsDestroyed())
                    {
                        startButton.Interactable = true;
                    }
                }

            });
            // Index 1 turns race mode on. Any other index turns it off.
            routeDashboard.TrainingModeToggleBar.OnValueChanged.AddListener(selectedIndex => { Controller.RaceMode = selectedIndex == 1; });

            routeDashboard.RouteDetailView.Controller.DialogsView = dialogsView;

            routeDashboard.Controller.SetRouteAction = Controller.SetRoute;
            routeDashboard.RouteDetailView.Controller.ChangeRouteAction = Controller.ShowChangeRoute;

            // Sets the toggle from the controller's current RaceMode so the view matches the
            // stored mode.
            routeDashboard.TrainingModeToggleBar.SelectedIndex = Controller.RaceMode ? 1 : 0;

            routeDashboard.UpdateView();

            ConnectVirtualPartnersTile(routeDashboard);
        }

        /// <summary>
        /// Public and callable again on the same dashboard, so it clears old listeners before
        /// adding new ones.
        /// </summary>
        public void ConnectVirtualPartnersTile(RouteDashboardViewBase routeDashboard)
        {
            if (routeDashboard.VirtualPartnersView != null)
            {
                var watchButton = routeDashboard.VirtualPartnersView.WatchButton;
                // Clearing first stops repeated calls from stacking several StartWatching handlers
                // on one button.
                watchButton.OnClick.RemoveAllListeners();
                watchButton.OnClick.AddListener(async () =>
                {
                    watchButton.Interactable = false;
                    try
                    {
                        await Controller.StartWatching();
                    }
                    finally
                    {
                        if (!watchButton.IsDestroyed())
                        {
                            watchButton.Interactable = true;
                        }
                    }

                });
            }

            // Only the cycling variant has ButtonClickAction. Other variants, or a null view, skip
            // this step.
            var virtualPartnersView = routeDashboard.VirtualPartnersView as VirtualPartnersViewCycling;
            if (virtualPartnersView != null)
            {
                virtualPartnersView.ButtonClickAction = Controller.ShowVirtualPartners;
            }
        }

        public virtual void ShowRouteDashboard()
        {
            googleAnalytics.LogScreen("RouteDashboardViewBase");
        }

        public virtual void ShowEventDashboard()
        {
            googleAnalytics.LogScreen("EventsDashboardViewBase");
        }

        /// <summary>
        /// Receives the training-type toggle index, cast to DashboardTrainingType. An index with no
        /// matching case throws.
        /// </summary>
        private void ChangeTrainingType(int trainingType)
        {
            switch ((DashboardTrainingType)trainingType)
            {
                case DashboardTrainingType.Route:
                    ShowRouteDashboard();
                    break;
                case DashboardTrainingType.OnlineRace:
                    ShowEventDashboard();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(trainingType), trainingType, null);
            }
        }

        public void SetUserData(UserData userData)
        {
            userView.SetUserData(userData);
        }

        public void SetSubscription(UserSubscriptionData subscription)
        {
            // With subscription checks off, neither the user panel nor the button is touched.
            if(!AppConfig.CheckSubscription)
            {
                return;
            }

            userView.SetSubscription(subscription);
            // Listeners are cleared on each call, so only the action for the current profile and
            // status remains.
            SubscriptionButton.OnClick.RemoveAllListeners();
            switch (Controller.SelectedSportProfile)
            {
                case SportProfile.Cycling:
                    // Cycling without a subscription shows a trial or upgrade prompt. With a
                    // subscription, the button is hidden.
                    if (!UserSubscriptionHelper.HasSubscription(subscription))
                    {
                        SubscriptionButton.Active = true;
                        SubscriptionButton.OnClick.AddListener(Controller.ShowSubscriptionByPlatform);
                        if (UserSubscriptionHelper.HasTrial(subscription))
                        {
                            SubscriptionButton.Text = I18n.Dashboard.Get("subscriptionButtonTrialText");
                        }
                        else
                        {
                            SubscriptionButton.Text = I18n.Dashboard.Get("subscriptionButtonUpgradeText");
                        }
                        SubscriptionButton.SetPreferredWidth();
                        NeedsLayoutChildren = true;
                    }
                    else
                    {
                        SubscriptionButton.Hidden = true;
                    }
                    break;
                // Running always shows the button, wired to ShowRunningKbPage, whatever the
                // subscription state.
                case SportProfile.Running:
                    {
                        SubscriptionButton.Active = true;
                        SubscriptionButton.Text = I18n.Dashboard.Get("subscriptionButtonFreeRunningBetaText");
                        SubscriptionButton.OnClick.AddListener(Controller.ShowRunningKbPage);
                        SubscriptionButton.SetPreferredWidth();
                        NeedsLayoutChildren = true;
                    }
                    break;
            }
            SubscriptionButton.NeedsLayoutChildren = true;

            // Content is created near the end of Initialize, so this guards calls made before it
            // exists.
            if (Content != null)
            {
                UpdateNavigation();
            }
        }

        public void ShowSubscriptionDialog(string localizedPrice)
        {
            dialogsView.AllowsCloseOfOverlay = true;
            var dialog = dialogsView.ShowDialog<SubscriptionDialog>();
            // A non-empty price is inserted into the button text. Null or empty falls back to the
            // generic label.
            dialog.SetSubscribeButtonText(!string.IsNullOrEmpty(localizedPrice) ? I18n.Dashboard.Get("subscribeForPriceDialogText", localizedPrice) : I18n.Dashboard.Get("subscribeDialogText"));
            dialog.MainButtonClickAction = () =>
            {
                Controller.PurchaseSubscription();
                dialog.Hide();
            };

            // The restore button is offered only on iOS and tvOS builds.
            if (BuildConfig.IsIOs || BuildConfig.IsTvOs)
            {
                dialog.ShowRestoreButton(true);
                dialog.RestorePurchaseClickAction = () =>
                {
                    Controller.RestoreSubscription();
                    dialog.Hide();
                };
            }
            else
            {
                dialog.ShowRestoreButton(false);
            }
            // Mobile builds open the legal pages with Application.OpenURL. tvOS instead shows
            // flash messages with the address in the text.
            if (BuildConfig.IsIOs || BuildConfig.IsAndroid)
            {
                dialog.TermsOfUseAction = () => { Application.OpenURL("https://legal.example/terms-of-use"); };
                dialog.PrivacyPolicyAction = () => { Application.OpenURL("https://legal.example/privacy-policy"); };
            }
            else if(AppConfig.TvOsOrEditorTvOs)
            {
                dialog.TermsOfUseAction = () =>
                    FlashMessageFactory.Create(I18n.Dashboard.Get("subscriptionTermOfUseText", "https://legal.example/terms-of-use")).Show();
                dialog.PrivacyPolicyAction = () =>
                    FlashMessageFactory.Create(I18n.Dashboard.Get("subscriptionPrivacyPolicyText", "https://legal.example/privacy-policy")).Show();
            }
        }

        /// <summary>
        /// Reuses a password dialog that is already displayed instead of stacking a second one.
        /// Either way it becomes modal, and the overlay can no longer be closed.
        /// </summary>
        public RacePasswordDialog ShowRacePasswordDialog()
        {
            RacePasswordDialog dialog;
            if (dialogsView.IsDialogDisplayed<RacePasswordDialog>())
            {
                dialog = dialogsView.GetDialog<RacePasswordDialog>();
            }
            else
            {
                dialog = dialogsView.ShowDialog<RacePasswordDialog>();
            }

            dialog.Modal = true;
            dialogsView.AllowsCloseOfOverlay = false;
            return dialog;
        }

        protected override void Update()
        {
            base.Update();

            // Target is 0 only when index 0 is selected and the map has loaded. It is 1 when
            // another tab is selected, when there is no map, or while the map is still loading.
            TargetBackgroundAlpha = TrainingTypeToggleBar.SelectedIndex == 0 ? Controller.Map == null ? 1 : (Controller.Map.MapLoaded ? 0 : 1) : 1;
            if (BackgroundImage.Color.a != TargetBackgroundAlpha)
            {
                Color c = BackgroundImage.Color;
                // Moves 0.05 per frame and then clamps. From 1 toward 0 it takes about 20 frames,
                // and an overshoot such as 0.03 - 0.05 is clamped to 0, so the fade reaches the
                // target exactly and the check above stops it.
                c.a += TargetBackgroundAlpha > BackgroundImage.Color.a ? 0.05f : -0.05f;
                if (c.a < 0) c.a = 0f;
                if (c.a > 1) c.a = 1f;
                BackgroundImage.Color = c;
            }
        }

        protected override void LayoutChildren()
        {
            // Reset before laying out so the flag reads false while this pass is in progress.
            DashboardLayoutComplete = false;
            
            base.LayoutChildren();

            UIUtils.SetImageSizeToFill(BackgroundImage, Width, Height);
            BackgroundImage.Center = Size / 2;

            altitudeChart.Width = Width;
            altitudeChart.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);

            menuButton.SetScale(Controller.GetUIScale());
            menuButton.Layout(1, 0, 1, 0, 0, 10, 10, 0);

            TrainingTypeToggleBar.SetPreferredWidth();
            // The width never drops below 200, even when the labels need less.
            TrainingTypeToggleBar.Width = TrainingTypeToggleBar.Width < 200 ? 200 : TrainingTypeToggleBar.Width;
            TrainingTypeToggleBar.Layout(1, 1, 1, 1, 0, 0, 11, 35);
            WorkoutButton.CenterY = TrainingTypeToggleBar.CenterY;
            // Overlaps the toggle by 2 units so the workout button sits flush against its left
            // edge.
            WorkoutButton.Right = TrainingTypeToggleBar.Left + 2;
            if (SportProfileToggleBar != null)
            {
                SportProfileToggleBar.Layout(0, 1, 0, 1, 11, 0, 0, 35);
            }

            // The inset is Width - menuButton.Left + 10, e.g. Width 1920 and menuButton.Left 1850
            // give 80, which keeps the button clear of the menu button.
            SubscriptionButton.Layout(1, 0, 1, 0, 0, 10, Width - menuButton.Left + 10, 0);

            userView.Layout(0.5f, 0, 0.5f, 0, 0, 10, 0, 0);

            currentValuesView.Layout(0, 0, 0, 0, 10, 10, 0, 0);

            dialogsView.Size = Size;

            // A coroutine starts on every pass, so several passes in one frame each start their
            // own. The flag becomes true one frame later.
            StartCoroutine(SetDashboardLayoutCompleteInNextFrame());
        }

        /// <summary>
        /// Handles escape only when this screen is on top. The first matching case wins: open
        /// dialog, then running start, then the menu.
        /// </summary>
        public override void OnEscape()
        {
            if (!IsOnTop)
            {
                return;
            }

            if (dialogsView.IsAnyDialogDisplayed)
            {
                // While any dialog is up, only a RacePasswordDialog reacts to escape. Other
                // dialogs are ignored here, which is why the result is null-checked.
                var dialog = dialogsView.GetDialog<RacePasswordDialog>();
                dialog?.OnEscape();
            }
            else if (!startIndicator.Hidden)
            {
                // A visible waiting indicator means a start is in progress, so escape cancels it.
                Controller.CancelStart();
            }
            else
            {
                Controller.ShowMenu();
            }
        }

        public void SetProgressLabel(string progressLabel)
        {
            startIndicator.SetLabel(progressLabel);
        }

        public virtual void ShowWaitingIndicator(UnityAction cancelAction)
        {
            startIndicator.Show(cancelAction);
            // Selects the cancel button so it receives input focus as soon as the indicator
            // appears.
            startIndicator.cancelButton.ButtonComponent.Select();
        }

        public virtual void HideWaitingIndicator()
        {
            startIndicator.Hide();
        }

        /// <summary>
        /// Empty hook for subclasses. It is called when the dialog count changes and at the end of
        /// SetSubscription once Content exists.
        /// </summary>
        public virtual void UpdateNavigation()
        {
        }

        /// <summary>
        /// Yielding null resumes on the next frame, so the flag turns true only after the current
        /// frame's layout has run.
        /// </summary>
        private IEnumerator SetDashboardLayoutCompleteInNextFrame()
        {
            // waits for the next frame
            yield return null;
            DashboardLayoutComplete = true;
        }
    }
}
