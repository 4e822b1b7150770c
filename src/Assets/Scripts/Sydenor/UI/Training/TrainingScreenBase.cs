/*
 * Builds the ride screen's child views once in Initialize and hands their controllers and
 * callbacks to the TrainingScreenController. After that, the controller drives the screen through
 * the show, hide and update methods below. Initialize dereferences Controller at once, so the
 * controller must already exist when it runs. Dialogs all go through dialogsView, and
 * ShowSingleDialog reuses a dialog of the same type that is already displayed instead of stacking
 * a second one. The lap view and the countdown hide themselves through Unity Invoke timers. Escape
 * closes the find-rider list first, then the statistics, and otherwise opens the menu; subclasses
 * supply the platform views and UpdateViewsVisibility.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Training.Dialog.Results;
using Sydenor.UI.Training.Magnet;
using Sydenor.UI.Training.MultiLap;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Training.RidersList;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.Training.Statistics;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// The ride screen (route training, time trial, online race, group ride): the views of the ride and its
    /// dialogs. Its <see cref="TrainingScreenController"/> drives it.
    /// </summary>
    public abstract class TrainingScreenBase : BaseRouteTrainingScreen
    {
        /// <summary>
        /// Resources paths of the play and pause sprites; only the pause sprite is loaded here,
        /// when the button is created.
        /// </summary>
        private const string PauseButtonIconPath = "Images/Icons/menu-pause";
        private const string ResumeButtonIconPath = "Images/Icons/menu-play";
        /// <summary>
        /// How long the lap view stays up; each ShowLap restarts this timer.
        /// </summary>
        private const float LapViewDisplaySeconds = 5f;
        /// <summary>
        /// How long "GO" stays on screen after the countdown reaches zero.
        /// </summary>
        private const float CountDownGoDisplaySeconds = 1f;

        /// <summary>
        /// Hidden in race mode by UpdatePauseButton.
        /// </summary>
        protected UIButton pauseButton;
        /// <summary>
        /// Null until CreateCurrentValuesView runs; each call replaces it with a view for the
        /// selected sport.
        /// </summary>
        protected CurrentValuesViewBase currentValuesView;

        private UILabel countdownLabel;
        private LapCreatedView lapCreatedView;
        private SplitResultsView splitsView;

        public TrainingTimeView TrainingTimeView { get; private set; }
        public Drafting.DraftingIndicatorView DraftingIndicatorView { get; private set; }
        public TrainingAltitudeChartView AltitudeChart { get; private set; }
        public DetailAltitudeChartView DetailAltitudeChart { get; private set; }
        public NearbyRidersViewBase NearbyRidersView { get; private set; }
        public StatisticsViewBase StatisticsView { get; private set; }
        public MagnetViewBase MagnetView { get; private set; }

        /// <summary>
        /// The list of all riders, to find one and skip to him (destroyed in online races).
        /// </summary>
        public RidersViewBase FindRiderView { get; private set; }

        public bool EndRideConfirmationDialogDisplayed =>
            dialogsView.IsDialogDisplayed<EndTrainingConfirmationDialog>() ||
            dialogsView.IsDialogDisplayed<EndRaceConfirmationDialog>();

        public bool TrainingPausedDialogDisplayed => dialogsView.IsDialogDisplayed<TrainingPausedDialog>();

        /// <summary>
        /// The "as" cast gives null if the attached controller is of another type.
        /// </summary>
        public new TrainingScreenController Controller => controller as TrainingScreenController;

        /// <summary>
        /// Read from the user settings on every access, so a change takes effect without rebuilding
        /// the screen.
        /// </summary>
        protected bool ShowDetailAltitudeChart => UserSettings.ShowAltitudeDetail;

        protected bool ShowNearbyRidersList => UserSettings.ShowNearbyRiders;

        /// <summary>
        /// Called once from Initialize; the view's Controller is handed to the screen controller.
        /// </summary>
        protected abstract NearbyRidersViewBase CreateNearbyRidersView();

        protected abstract StatisticsViewBase CreateStatisticsView();

        protected abstract RidersViewBase CreateRidersView();

        protected abstract MagnetViewBase CreateMagnetView();

        /// <summary>
        /// Shows or hides the charts and lists that the statistics and the UI scale leave room for.
        /// </summary>
        protected abstract void UpdateViewsVisibility();

        /// <summary>
        /// Adds the controller as a component on the same GameObject as the screen.
        /// </summary>
        protected override BaseTrainingScreenController CreateController()
        {
            return this.AddComponent<TrainingScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The button calls Controller.PauseOrResume, so Controller must be set before this
            // point.
            pauseButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(PauseButtonIconPath), ButtonSize.Plain, ButtonStyle.Round);
            pauseButton.name = "pauseButton";
            // Draws the icon at half its sprite's native size.
            pauseButton.Image.Size = pauseButton.Image.NativeSize / 2;
            pauseButton.OnClick.AddListener(Controller.PauseOrResume);

            AltitudeChart = UIRect.Create<TrainingAltitudeChartView>(transform);
            // The cast can leave this null; Update checks it before calling UpdateViewsVisibility.
            Controller.AltitudeChartController = AltitudeChart.Controller as TrainingAltitudeChartController;

            DetailAltitudeChart = UIRect.Create<DetailAltitudeChartView>(transform);
            Controller.DetailAltitudeChartController = DetailAltitudeChart.Controller as DetailAltitudeChartController;

            NearbyRidersView = CreateNearbyRidersView();
            Controller.NearbyRidersController = NearbyRidersView.Controller;
            // The nearby riders list gets the controller's rank lookup.
            Controller.NearbyRidersController.GetOnlineRaceRiderRankFunc = Controller.GetRiderRank;

            TrainingTimeView = UIRect.Create<TrainingTimeView>(transform);

            DraftingIndicatorView = UIRect.Create<Drafting.DraftingIndicatorView>(transform);
            // These views start hidden, and the controller or toggles show them later.
            DraftingIndicatorView.Active = false;

            MagnetView = CreateMagnetView();
            MagnetView.Active = false;

            splitsView = UIRect.Create<SplitResultsView>(transform);
            Controller.SplitsController = splitsView.Controller;
            splitsView.Active = false;

            StatisticsView = CreateStatisticsView();
            Controller.StatisticsController = StatisticsView.Controller;
            StatisticsView.Active = false;

            FindRiderView = CreateRidersView();
            // Every edit of the search text runs Controller.SearchRiders.
            FindRiderView.SearchInputField.OnValueChanged.AddListener(Controller.SearchRiders);
            FindRiderView.RidersListView.GetRiderRankFunc = Controller.GetRiderRank;
            // Clicking a rider in the list makes the controller skip to that rider.
            FindRiderView.RidersListView.RiderClickedAction = Controller.SkipToRider;
            FindRiderView.Active = false;

            lapCreatedView = UIRect.Create<LapCreatedView>(transform);
            lapCreatedView.Active = false;

            countdownLabel = UIRect.Create<UILabel>(transform, "countdownLabel");
            countdownLabel.FontSize = 300;
            countdownLabel.FontStyle = FontStyle.Bold;
            countdownLabel.Color = Colors.White;
            // Overflow on both axes keeps the 300-size digits from being clipped by the label's
            // bounds.
            countdownLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            countdownLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            countdownLabel.Active = false;

            // Unity draws later siblings on top, so moving the dialogs last keeps them above every
            // view created above.
            dialogsView.SetAsLastSibling();
        }

        /// <summary>
        /// Recomputes the view visibility every frame, but only once Initialize has wired the
        /// altitude chart controller.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (Controller != null && Controller.AltitudeChartController != null)
            {
                UpdateViewsVisibility();
            }
        }

        /// <summary>
        /// Replaces the current values view with one for Controller.SelectedSportProfile and
        /// connects it to the controller.
        /// </summary>
        public void CreateCurrentValuesView()
        {
            if (currentValuesView != null)
            {
                // The previous view is destroyed so that two value panels are never kept side by
                // side.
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
                    // Only cycling and running have a view; any other profile throws.
                    throw new System.ArgumentOutOfRangeException("SelectedSportProfile");
            }

            currentValuesView.ConnectTrainerAction = Controller.ShowDeviceScreen;
            Controller.CurrentValuesViewController = currentValuesView.Controller;
            // The new view was added as the last sibling, so the dialogs are moved back on top of
            // it.
            dialogsView.SetAsLastSibling();
            NeedsLayoutChildren = true;
        }

        #region Training state

        public void SetTrainingTime(double time)
        {
            TrainingTimeView.SetTrainingTime(time);
        }

        /// <summary>
        /// The pause button's presence changes the layout, so a relayout is requested.
        /// </summary>
        public void UpdatePauseButton(bool raceMode)
        {
            pauseButton.Active = !raceMode;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The base only requests a relayout; overrides can use isMultiLap.
        /// </summary>
        public virtual void UpdateLapButton(bool isMultiLap)
        {
            NeedsLayoutChildren = true;
        }

        public void InitCurrentLapView(int currentLap, int totalLaps)
        {
            TrainingTimeView.SetLapIndicator(currentLap, totalLaps);
        }

        /// <summary>
        /// Shows the lap just created for a few seconds (with the best lap and the lap count in multi-lap rides).
        /// </summary>
        public void ShowLap(Lap lap, Lap bestLap = null, int currentLap = 0, int totalLaps = 0)
        {
            // With a null lap nothing is shown, and a pending hide timer is left as it is.
            if (lap == null)
            {
                return;
            }

            // Cancels the pending hide, so a lap shown 3 s after the previous one still stays a
            // full 5 s.
            CancelInvoke(nameof(HideLap));
            lapCreatedView.Active = true;
            lapCreatedView.Set(lap, bestLap, currentLap, totalLaps);
            NeedsLayoutChildren = true;
            Invoke(nameof(HideLap), LapViewDisplaySeconds);
        }

        private void HideLap()
        {
            lapCreatedView.Active = false;
        }

        /// <summary>
        /// Shows the seconds left before the start, then "GO".
        /// </summary>
        public void ShowCountDown(float countDown)
        {
            countdownLabel.Active = true;
            // Any value at or below zero, negative ones included, shows "GO".
            if (countDown > 0)
            {
                // Cancels a hide still pending from an earlier "GO", so the label is not hidden in
                // the middle of a new countdown.
                CancelInvoke(nameof(HideCountDown));
                // Rounds up for display: 2.7 shows "3", and 2.0 also shows "3" because the integer
                // part is incremented.
                countdownLabel.Text = ((int) countDown + 1).ToString();
                // Scale is 1 plus half the fractional part, so 2.7 gives 1.35. Each digit appears
                // near 1.5 and shrinks to 1 as its second runs out.
                countdownLabel.SetScale(1 + (countDown - (int) countDown) / 2);
            }
            else
            {
                countdownLabel.Text = I18n.Training.Get("trainingCountdownGoLabel");
                countdownLabel.SetScale(1);
                Invoke(nameof(HideCountDown), CountDownGoDisplaySeconds);
            }

            // Recentres the label because its text and scale have just changed.
            countdownLabel.Center = Size / 2;
        }

        private void HideCountDown()
        {
            countdownLabel.Active = false;
        }

        public void ShowTimeTrialBikeNotAllowed()
        {
            FlashMessageFactory.CreateWarning(I18n.Training.Get("timeTrialBikeNotAllowedMessage"), FlashMessageLocation.Bottom, 6).Show();
        }

        #endregion

        #region Views

        /// <summary>
        /// Nothing happens while FindRiderView is null.
        /// </summary>
        public void ReloadRidersList(List<RiderWrapper> riders)
        {
            if (FindRiderView != null)
            {
                FindRiderView.ReloadRidersList(riders);
            }
        }

        public void ToggleFindRider()
        {
            ToggleFindRiderView();
        }

        /// <summary>
        /// Opening the list closes the statistics and reloads the riders from the controller;
        /// closing it does not reload.
        /// </summary>
        protected virtual void ToggleFindRiderView()
        {
            if (FindRiderView == null)
            {
                return;
            }

            FindRiderView.Active = !FindRiderView.Active;
            if (FindRiderView.Active)
            {
                StatisticsView.Active = false;
                FindRiderView.ReloadRidersList(Controller.GetRidersList());
            }
        }

        /// <summary>
        /// Statistics and the find-rider list are never open together. Visibility is recomputed at
        /// once instead of waiting for the next Update.
        /// </summary>
        public virtual void ToggleStatistics()
        {
            StatisticsView.Active = !StatisticsView.Active;
            if (StatisticsView.Active && FindRiderView != null)
            {
                FindRiderView.Active = false;
            }

            UpdateViewsVisibility();
        }

        public void ShowSplitsView()
        {
            splitsView.Active = true;
        }

        public void HideSplitsView()
        {
            splitsView.Active = false;
        }

        #endregion

        #region Dialogs

        public void HideDialog<T>() where T : Sydenor.UI.Dialog.BaseDialog
        {
            dialogsView.HideDialog<T>();
        }

        /// <summary>
        /// Returns the displayed dialog of this type if there is one. Callers then only reassign
        /// its callbacks instead of opening a duplicate.
        /// </summary>
        private T ShowSingleDialog<T>() where T : Sydenor.UI.Dialog.BaseDialog
        {
            return dialogsView.GetDialog<T>() ?? dialogsView.ShowDialog<T>();
        }

        public void ShowStartTrainingDialog()
        {
            var dialog = ShowSingleDialog<StartTrainingDialog>();
            dialog.SetRaceMode(Controller.RaceMode);
            dialog.SetWarmUpEnabled(Controller.WarmUpEnabled);
            dialog.MainButtonClickAction = Controller.StartTraining;
            // The main button starts the ride and the right button starts the warm-up.
            dialog.RightButtonClickAction = Controller.StartWarmUp;
        }

        public void ShowWarmUpDialog(bool eventMode)
        {
            var dialog = ShowSingleDialog<WarmUpDialog>();
            // In event mode the main button is hidden, so the rider cannot end the warm-up early.
            dialog.MainButton.Active = !eventMode;
            dialog.MainButtonClickAction = () =>
            {
                // The warm-up is finished before training starts.
                Controller.FinishWarmUp();
                Controller.StartTraining();
            };
        }

        public void HideWarmUpDialog()
        {
            HideDialog<WarmUpDialog>();
        }

        public void SetWarmUpData(double power, double heartRate, double time)
        {
            // GetDialog is null when the warm-up dialog is not displayed, and
            // SetTrainingDialogData then does nothing.
            SetTrainingDialogData(dialogsView.GetDialog<WarmUpDialog>(), power, heartRate, time);
        }

        public void ShowCooldownDialog()
        {
            var dialog = ShowSingleDialog<CoolDownDialog>();
            // Ends the ride, passing the current race mode.
            dialog.MainButtonClickAction = () => Controller.EndRide(Controller.RaceMode);
        }

        public void HideCoolDownDialog()
        {
            HideDialog<CoolDownDialog>();
        }

        public void SetCoolDownData(double power, double heartRate, double time)
        {
            SetTrainingDialogData(dialogsView.GetDialog<CoolDownDialog>(), power, heartRate, time);
        }

        /// <summary>
        /// Shows NaN power or heart rate as "N/A" instead of a formatted number; the time always
        /// goes through TimeFormatter with Style1.
        /// </summary>
        private static void SetTrainingDialogData(TrainingDialog dialog, double power, double heartRate, double time)
        {
            if (dialog == null)
            {
                return;
            }

            dialog.SetPower(double.IsNaN(power) ? "N/A" : Units.FormatPowerValue(power));
            dialog.SetHeartRate(double.IsNaN(heartRate) ? "N/A" : Units.FormatHeartRateValue(heartRate));
            dialog.SetTrainingTime(TimeFormatter.Format(time, TimeFormat.Style1));
        }

        public void ShowTrainingPausedDialog()
        {
            var dialog = ShowSingleDialog<TrainingPausedDialog>();
            dialog.MainButtonClickAction = Controller.ResumeTraining;
            // The right button ends the ride through EndTraining, which may lead on to the
            // cool-down.
            dialog.RightButtonClickAction = EndTraining;
        }

        public void ShowTrainingFinishedDialog()
        {
            var dialog = ShowSingleDialog<TrainingFinishedDialog>();
            dialog.MainButtonClickAction = Controller.RideAgain;
            dialog.RightButtonClickAction = EndTraining;
        }

        /// <summary>
        /// Asks whether to end the ride (continue on the main button, end on the right one).
        /// </summary>
        public void ShowEndTrainingConfirmationDialog(bool race)
        {
            // Typed as TwoButtonDialog so both branches share the right-button assignment below.
            Sydenor.UI.Dialog.TwoButtonDialog dialog;
            if (race)
            {
                var raceDialog = ShowSingleDialog<EndRaceConfirmationDialog>();
                // Group rides and time trials get their own dialog setup; an online race keeps the
                // dialog as it was shown.
                if (Controller.GroupRideMode)
                {
                    raceDialog.SetGroupRideMode();
                }
                else if (!Controller.OnlineRaceMode)
                {
                    raceDialog.SetTimeTrialMode();
                }
                dialog = raceDialog;
            }
            else
            {
                dialog = ShowSingleDialog<EndTrainingConfirmationDialog>();
            }

            dialog.RightButtonClickAction = EndTraining;
        }

        /// <summary>
        /// Ends the ride: the cool-down follows when enabled, otherwise the screen closes.
        /// </summary>
        private void EndTraining()
        {
            // FinishTraining always runs before the cool-down starts or the screen closes.
            Controller.FinishTraining();
            if (Controller.CoolDownEnabled)
            {
                Controller.StartCoolDown();
            }
            else
            {
                Controller.Close();
            }
        }

        public void ShowEndRaceDialog()
        {
            ShowSingleDialog<EndRaceDialog>().MainButtonClickAction = Controller.Close;
        }

        public void ShowEndTimeTrialDialog()
        {
            ShowSingleDialog<EndTimeTrialDialog>().MainButtonClickAction = Controller.Close;
        }

        /// <summary>
        /// Shows the end of the group ride; it can be closed once the server confirmed the finish.
        /// </summary>
        public void ShowEndGroupRideDialog()
        {
            var dialog = ShowSingleDialog<EndGroupRideDialog>();
            // Stays disabled until UpdateEndGroupRideDialog(true) enables it.
            dialog.MainButton.Interactable = false;
            dialog.MainButtonClickAction = Controller.Close;
        }

        public void UpdateEndGroupRideDialog(bool finishConfirmed)
        {
            // Does nothing if the dialog is not displayed.
            var dialog = dialogsView.GetDialog<EndGroupRideDialog>();
            if (dialog != null)
            {
                dialog.MainButton.Interactable = finishConfirmed;
            }
        }

        /// <summary>
        /// Tells that the finish is not confirmed by the server yet; the rider can leave anyway.
        /// </summary>
        public void ShowEndOnlineRaceConfirmationDialog()
        {
            // The main button force-closes the screen without waiting for the confirmation.
            ShowSingleDialog<EndOnlineRaceConfirmationDialog>().MainButtonClickAction = Controller.ForceClose;
        }

        /// <summary>
        /// Hides the dialog; returns whether it was displayed.
        /// </summary>
        public bool HideEndOnlineRaceConfirmationDialog()
        {
            var dialog = dialogsView.GetDialog<EndOnlineRaceConfirmationDialog>();
            if (dialog == null)
            {
                return false;
            }

            dialog.Hide();
            return true;
        }

        /// <summary>
        /// The first call opens the dialog and, in group ride mode, switches it to its group ride
        /// look; later calls only update the countdown text.
        /// </summary>
        public void UpdateEventStartCountdownDialog(float timeToStart)
        {
            var dialog = dialogsView.GetDialog<EventStartCountdownDialog>();
            if (dialog == null)
            {
                dialog = dialogsView.ShowDialog<EventStartCountdownDialog>();
                if (Controller.GroupRideMode)
                {
                    dialog.SetGroupRide();
                }
            }

            dialog.SetCountdownValue(TimeFormatter.Format(timeToStart, TimeFormat.Style1));
        }

        /// <summary>
        /// Hides the event start countdown dialog, whether it was opened for an online race or a
        /// group ride.
        /// </summary>
        public void HideOnlineRaceCountdownDialog()
        {
            HideDialog<EventStartCountdownDialog>();
        }

        public void ShowGroupRideLeaderDisconnectedDialog()
        {
            ShowSingleDialog<GroupRideLeaderDisconnectedDialog>();
        }

        public void HideGroupRideLeaderDisconnectedDialog()
        {
            HideDialog<GroupRideLeaderDisconnectedDialog>();
        }

        public void ShowResultsDialog(List<UserSplitResultData> results, UserSplitResultData userResult)
        {
            // If a results dialog is already displayed, its results are replaced instead of a
            // second dialog being opened.
            ShowSingleDialog<ResultsDialog>().Controller.SetResults(results, userResult);
        }

        #endregion

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The right offset is the menu button's distance from the right edge plus 10, which
            // places the pause button next to the menu button.
            pauseButton.Layout(1, 0, 1, 0, 0, 10, Width - menuButton.Left + 10, 0);

            AltitudeChart.Width = Width;
            AltitudeChart.Layout(0, 1, 0, 1, 0, 0, 0, 0);
            DetailAltitudeChart.Layout(0, 0, 0, 0, 10f, 100f, 0, 0);
            // The nearby riders list moves down from 100 to 193 while the detail altitude chart is
            // shown, so the two do not overlap.
            NearbyRidersView.Layout(0, 0, 0, 0, 10f, DetailAltitudeChart.Active ? 193f : 100f, 0, 0);
            if (currentValuesView != null)
            {
                currentValuesView.Layout(0, 0, 0, 0, 10f, 10f, 0, 0);
            }

            TrainingTimeView.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);
            // The drafting indicator and the magnet view share the spot 10 below the training time
            // view.
            DraftingIndicatorView.Layout(0.5f, 0f, 0.5f, 0f, 0, TrainingTimeView.Height + 10, 0, 0);
            MagnetView.Layout(0.5f, 0f, 0.5f, 0f, 0, TrainingTimeView.Height + 10, 0, 0);
            splitsView.Layout(1, 0, 1, 0, 0, 70, 10, 0);
            StatisticsView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            lapCreatedView.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            countdownLabel.Center = Size / 2;

            if (FindRiderView != null)
            {
                FindRiderView.Layout(0, 0, 0, 0, 230f, 0, 0, 0);
                // The width leaves 240: the 230 left offset plus 10 on the right. The height stops
                // at the altitude chart.
                FindRiderView.Size = new Vector2(Size.x - 240, Size.y - AltitudeChart.Size.y);
            }

            dialogsView.Size = Size;
        }

        /// <summary>
        /// Does nothing while another screen is on top or any dialog is displayed.
        /// </summary>
        public override void OnEscape()
        {
            if (!IsOnTop)
            {
                return;
            }

            if (dialogsView.IsAnyDialogDisplayed)
            {
                return;
            }

            if (FindRiderView != null && FindRiderView.Active)
            {
                ToggleFindRiderView();
                return;
            }

            if (StatisticsView.Active)
            {
                ToggleStatistics();
                return;
            }

            Controller.ShowMenu();
        }
    }
}
