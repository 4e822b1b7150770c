/*
 * Shared base for spectator screens. Initialize builds the overlay widgets, hands each
 * sub-controller to the SpectatorScreenController in spectator mode, and wires clicks and search
 * back to it. While the riders panel is open, Update refreshes its list at most once every half
 * second. The toggle methods keep the riders and splits panels from being open together, and
 * Escape closes whichever panel is open before it opens the menu. CreateCurrentValuesView must run
 * before the first LayoutChildren, which lays out currentValuesView without a null check, and
 * subclasses supply the riders panel through CreateRidersView.
 */
using System;
using PeldaRia.UI;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.CurrentValues;
using Sydenor.UI.Factories;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AltitudeChart;
using Sydenor.UI.Training.NearbyRiders;
using Sydenor.UI.Spectator.SplitsResults;
using Sydenor.UI.Training.RidersList;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.Spectator
{
	public abstract class SpectatorScreenBase : BaseRouteTrainingScreen
	{
		private const double UpdateRidersListInterval = 0.5d;

		public UIButton ChangeViewButton { get; protected set; }
		public UIButton CloseButton { get; protected set; }
		public TrainingTimeView TrainingTimeView { get; private set; }
		public NearbyRidersViewBase NearbyRidersView { get; private set; }
		public TrainingAltitudeChartView AltitudeChart { get; private set; }
		public DetailAltitudeChartView DetailAltitudeChart { get; private set; }
		public SpectatorFollowedRiderInfoView FollowedRiderInfoView { get; private set; }
		public RidersViewBase RidersView { get; private set; }
		public SplitsResultsView SplitsView { get; private set; }
		protected SpectatorNoRiderDialog noRiderDialog;
		private TimeSpan ridersListUpdatedTimestamp;
		private CurrentValuesViewBase currentValuesView;
		private UILabel countdownLabel;

		/// <summary>
		/// Casts the base controller field. The CreateController override below is what supplies a
		/// SpectatorScreenController; for any other type the cast gives null.
		/// </summary>
		public SpectatorScreenController Controller => controller as SpectatorScreenController;

		protected override void Initialize()
		{
			base.Initialize();
			ChangeViewButton = ButtonFactory.CreateBlack(transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
			ChangeViewButton.name = "ChangeViewButton";
			// Switches between map and video; any other current mode switches to map.
			ChangeViewButton.OnClick.AddListener(() => { Controller.ViewMode = Controller.ViewMode == TrainingViewMode.Map ? TrainingViewMode.Video : TrainingViewMode.Map; });
			Sprite closeIcon = Resources.Load<Sprite>("Images/Icons/menu-end-ride");
			CloseButton = ButtonFactory.CreateBlack(transform, null, closeIcon, ButtonSize.Plain, ButtonStyle.Round);
			CloseButton.name = "CloseButton";
			CloseButton.Image.Size = CloseButton.Image.NativeSize / 4;
			CloseButton.OnClick.AddListener(Controller.Close);
			AltitudeChart = UIRect.Create<TrainingAltitudeChartView>(transform);
			Controller.AltitudeChartController = AltitudeChart.Controller as TrainingAltitudeChartController;
			Controller.AltitudeChartController.SpectatorMode = true;
			// In spectator mode, pins on the overview chart can be clicked but not dragged.
			Controller.AltitudeChartController.AllowPinClick = true;
			Controller.AltitudeChartController.AllowPinDrag = false;
			DetailAltitudeChart = UIRect.Create<DetailAltitudeChartView>(transform);
			Controller.DetailAltitudeChartController = DetailAltitudeChart.Controller as DetailAltitudeChartController;
			Controller.DetailAltitudeChartController.SpectatorMode = true;
			NearbyRidersView = UIRect.Create<NearbyRidersViewDesktop>(transform);
			Controller.NearbyRidersController = NearbyRidersView.Controller;
			Controller.NearbyRidersController.SpectatorMode = true;
			Controller.NearbyRidersController.GetOnlineRaceRiderRankFunc = Controller.GetRiderRank;
			countdownLabel = UIRect.Create<UILabel>(transform, "countdownLabel");
			countdownLabel.FontSize = 300;
			countdownLabel.FontStyle = FontStyle.Bold;
			countdownLabel.Color = Colors.White;
			countdownLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			countdownLabel.VerticalOverflow = VerticalWrapMode.Overflow;
			// Stays hidden until UpdateCountdownLabel finds the start time in range.
			countdownLabel.Active = false;
			TrainingTimeView = UIRect.Create<TrainingTimeView>(transform);
			RidersView = CreateRidersView();
			// Search text, rider clicks, rank lookups and the follow-leader switch all route to
			// the screen controller.
			RidersView.SearchInputField.OnValueChanged.AddListener(Controller.SearchRiders);
			RidersView.Active = false;
			RidersView.RidersListView.GetRiderRankFunc = Controller.GetRiderRank;
			RidersView.RidersListView.RiderClickedAction = Controller.FollowRider;
			RidersView.FollowLeaderSwitch.OnValueChanged.AddListener(isOn => { Controller.FollowLeader = isOn; });
			SplitsView = UIRect.Create<SplitsResultsView>(transform);
			SplitsView.SpectatorScreenController = Controller;
			SplitsView.Active = false;
			// Moved to the last sibling so that, under Unity UI draw order, dialogs render above
			// every widget created before it.
			dialogsView.SetAsLastSibling();
		}

		protected override BaseTrainingScreenController CreateController()
		{
			return this.AddComponent<SpectatorScreenController>();
		}

		public void CreateCurrentValuesView()
		{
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
			Controller.CurrentValuesViewController = currentValuesView.Controller;
			Controller.CurrentValuesViewController.SpectatorMode = true;
		}

		protected abstract RidersViewBase CreateRidersView();

		protected override void Update()
		{
			base.Update();
			if (RidersView.Active)
			{
				// The timestamp is reset before the reload check, so the throttle still holds on
				// ticks where CheckRidersListDataReload returns true and the list is left
				// unchanged.
				if (Clock.SecondsSince(ridersListUpdatedTimestamp) > UpdateRidersListInterval)
				{
					ridersListUpdatedTimestamp = Clock.Now;
					if (Controller != null && !Controller.CheckRidersListDataReload(false))
					{
						RidersView.AllRiders = Controller.GetRidersList();
						RidersView.UpdateVisibleRiders();
					}
				}
			}
		}

		public void SetTrainingTime(double time, double gap = double.MinValue)
		{
			// Negative times are shown as their magnitude plus one second, so -2.3 becomes 3.3.
			// The gap default of double.MinValue is passed through unchanged.
			if (time < 0)
				time = -time + 1d;
			TrainingTimeView.SetTrainingTime(time, gap);
		}
		
		public void UpdateCountdownLabel(double timeToStart)
		{
			// The label shows only while timeToStart lies strictly between -1 and 5.
			bool countdown = timeToStart < 5 && timeToStart > -1d;
			countdownLabel.Active = countdown;
			if (!countdown)
				return;
			if (timeToStart > 0)
			{
				// The digit is the truncated value plus one, and the scale shrinks within each
				// second. At 2.4 it shows "3" at scale 1.2. At 2.0 it still shows "3" at scale 1,
				// and at 1.99 it jumps to "2" at about 1.5.
				countdownLabel.Text = ((int)timeToStart + 1).ToString();
				countdownLabel.SetScale(1 + ((float)timeToStart - (int)timeToStart) / 2);
			}
			else
			{
				countdownLabel.Text = "GO";
				// Between -1 and 0 the cast truncates toward zero, so the fraction is negative and
				// the scale dips below 1: -0.6 gives about 0.9.
				countdownLabel.SetScale(1 + ((float)timeToStart - (int)timeToStart) / 6);
			}
			countdownLabel.Center = Size / 2;
		}

		public void UpdateChangeViewButton(TrainingViewMode viewMode)
		{
			// The icon shows the mode that a click switches to. For any mode other than map or
			// video, the previous icon stays but is still resized and laid out again.
			if (viewMode == TrainingViewMode.Map)
			{
				ChangeViewButton.Icon = Resources.Load<Sprite>("Images/Icons/menu-video");
			}
			else if (viewMode == TrainingViewMode.Video)
			{
				ChangeViewButton.Icon = Resources.Load<Sprite>("Images/Icons/menu-map");
			}
			ChangeViewButton.Image.Size = ChangeViewButton.Image.NativeSize / 4;
			ChangeViewButton.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
		}

		public void ShowFollowedRiderInfoView(IRouteRider rider)
		{
			// Cancelling the pending hide first makes each call restart the ten-second timer, so
			// an earlier timer cannot remove the new info.
			CancelInvoke(nameof(HideFollowedRiderInfoView));
			
			if (FollowedRiderInfoView == null)
				FollowedRiderInfoView = UIRect.Create<SpectatorFollowedRiderInfoView>(transform);
			FollowedRiderInfoView.SetRider(rider, Controller.ExternalRace);
			LayoutChildren();
			Invoke((nameof(HideFollowedRiderInfoView)), 10f);
		}

		public void HideFollowedRiderInfoView()
		{
			if (FollowedRiderInfoView != null)
				Destroy(FollowedRiderInfoView.gameObject);
		}

		public void ShowNoRiderDialog()
		{
			if (noRiderDialog != null)
				return;
			noRiderDialog = dialogsView.ShowDialog<SpectatorNoRiderDialog>();
			noRiderDialog.MainButtonClickAction = () => { Controller.Close(); };
		}
		
		public void HideNoRiderDialog()
		{
			if (noRiderDialog != null)
				noRiderDialog.Hide();
		}

		/// <summary>
		/// Opening or closing the riders panel hides splits, and ToggleSplitsView does the reverse,
		/// so the toggles never leave both panels open.
		/// </summary>
		public virtual void ToggleRidersList()
		{
			if (RidersView == null)
				return;
			if (SplitsView != null)
				SplitsView.Active = false;
			RidersView.Active = !RidersView.Active;
		}

		public virtual void ToggleSplitsView()
		{
			if (SplitsView == null)
				return;
			if (RidersView != null)
				RidersView.Active = false;
			SplitsView.Active = !SplitsView.Active;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			// CloseButton is placed from menuButton's Left and ChangeViewButton from CloseButton's
			// Left, so this order must be kept.
			CloseButton.Layout(1, 0, 1, 0, 0, 10f, Width - menuButton.Left + 10, 0);
			ChangeViewButton.Layout(1, 0, 1, 0, 0, 10f, Width - CloseButton.Left + 10, 0);
			AltitudeChart.Width = Width;
			AltitudeChart.Layout(0, 1, 0, 1, 0, 0, 0, 0);
			DetailAltitudeChart.Layout(0, 0, 0, 0, 10f, 100f, 0, 0);
			// Uses an offset of 193 instead of 100 while the detail chart, itself placed at 100,
			// is active.
			NearbyRidersView.Layout(0, 0, 0, 0, 10f, DetailAltitudeChart.Active ? 193f : 100f, 0, 0);
			currentValuesView.Layout(0, 0, 0, 0, 10f, 10f, 0, 0);
			countdownLabel.Center = Size / 2;
			TrainingTimeView.Layout(0.5f, 0f, 0.5f, 0f, 0, 0, 0, 0);
			if (FollowedRiderInfoView != null)
				FollowedRiderInfoView.Layout(0.5f, 0f, 0.5f, 0f, 0, 50f, 0, 0);
			RidersView.Layout(0, 0, 0, 0, 230f, 0, 0, 0);
			// The panels take the width less 240 and the height less the altitude chart's height,
			// which is why the chart is sized and laid out earlier.
			RidersView.Size = new Vector2(Size.x - 240, Size.y - AltitudeChart.Size.y);
			if (SplitsView != null)
			{
				SplitsView.Layout(0, 0, 0, 0, 230f, 0, 0, 0);
				SplitsView.Size = new Vector2(Size.x - 240, Size.y - AltitudeChart.Size.y);
			}
			dialogsView.Size = Size;
		}

		public override void OnEscape()
		{
			// Escape is ignored unless this screen is on top and no dialog is showing. Otherwise
			// it closes splits first, then riders, and only then opens the menu.
			if (!IsOnTop)
				return;
			if (dialogsView.IsAnyDialogDisplayed)
				return;
			if (SplitsView != null && SplitsView.Active)
			{
				ToggleSplitsView();
				return;
			}
			if (RidersView != null && RidersView.Active)
			{
				ToggleRidersList();
				return;
			}
			Controller.ShowMenu();
		}
	}
}
