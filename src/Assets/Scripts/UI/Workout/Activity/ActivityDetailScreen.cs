/*
 * Builds a post-workout summary screen inside a vertically scrolling content area. It holds a
 * title with discard and save buttons, a description, a row of stat tiles, a hidden one-tab bar,
 * an effort chart and a feedback box. Awake attaches the controller and Initialize creates the
 * views. The controller later calls Set to fill them from the activity and the rider's sample
 * buffers. LayoutChildren stacks everything with a 160-unit left margin and places the tiles left
 * to right, skipping hidden ones. Save and discard go through the controller and then close the
 * screen, either directly or from a confirmation dialog.
 */
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.Common.TabBar;
using Sydenor.UI.Workout.Dialogs;
using Sydenor.UI.Workout.SelectWorkout;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Sydenor.UI.Workout.Activity {
	public class ActivityDetailScreen : BaseWorkoutScreen {
		
		/// <summary>
		/// Fixed width of each stat tile; LayoutChildren uses it together with TileSpacing to
		/// advance along the row.
		/// </summary>
		private const int InfoViewWidth = 224;
		/// <summary>
		/// Chart size passed to WorkoutEffortView.Set; it equals that view's DefaultWidth and
		/// DefaultHeight.
		/// </summary>
		private const int WorkoutChartWidth = 1600;
		private const int WorkoutChartHeight = 457;
		/// <summary>
		/// Horizontal gap left after each visible tile.
		/// </summary>
		private const int TileSpacing = 24;

		public ActivityDetailScreenController Controller { get; private set; }

		public override Common.TopBar.BreadCrumbNavigationMode BreadCrumbNavigationMode {
			get { return Common.TopBar.BreadCrumbNavigationMode.TopMost; }
		}

		#region Views

		private UIScrollView contentScrollView;
		private UILabel titleLabel;
		private UILabel descriptionLabel;
		private UIButton discardButton;
		private UIButton saveButton;
		
		private UILabel feedbackLabel;
		private FeedbackView feedbackView;
		
		private WorkoutDetailLabelView effortView;
		private WorkoutDetailLabelView durationView;
		private WorkoutDetailLabelView powerView;
		private WorkoutDetailLabelView cadenceView;
		private WorkoutDetailLabelView heartRateView;

		private TabBarView tabBarView;

		private WorkoutEffortView workoutEffortChart;
		#endregion

		#region Dialogs
		
		private BaseDialog discardWorkoutDialog;
		private BaseDialog updateFtpDialog;

		#endregion
		
		
		#region Lifecycle
		
		protected override void Awake() {
			base.Awake();

			// AddComponent runs the controller's Awake right away, and that Awake looks this
			// screen up on the same GameObject.
			Controller = this.AddComponent<ActivityDetailScreenController>();
		}

		protected override void Initialize() {
			base.Initialize();

			#region Views
			
			contentScrollView = ScrollViewFactory.Create(transform);
			contentScrollView.name = "contentScrollView";
			contentScrollView.Horizontal = false;
			Destroy(contentScrollView.VerticalScrollBar.gameObject);
			
			titleLabel = LabelFactory.Create(contentScrollView.Content.transform, 80, Fonts.Workouts.BarlowCondensed600);
			titleLabel.name = "titleLabel";
			titleLabel.Text = I18n.Workout.Get("workoutSummary").ToUpper();
			titleLabel.Color = Colors.Workouts.White;
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			titleLabel.TrimSize();
			
			discardButton = ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform, I18n.Workout.Get("discard"), size: ButtonSize.Plain);
			discardButton.name = "discardButton";
			discardButton.OnClick.AddListener(ShowDiscardWorkoutDialog);
			discardButton.SetPreferredWidth();

			saveButton = ButtonFactory.Workouts.CreateMalachite(contentScrollView.Content.transform, I18n.Workout.Get("saveAndClose"), size: ButtonSize.Plain);
			saveButton.name = "saveButton";
			// SaveWorkout is async void, so this check runs without waiting for the save; the FTP
			// result comes from the activity data. After a successful FTP test the screen is
			// closed by the update dialog instead, since both of its buttons close it.
			saveButton.OnClick.AddListener(() => {
				Controller.SaveWorkout();
				if (Controller.ActivityFtpTestResult != null && Controller.ActivityFtpTestResult.Success) {
					ShowUpdateFtpDialog(Controller.ActivityFtpTestResult.NewValue);
				} else {
					Close();
				}
			});
			saveButton.SetPreferredWidth();

			descriptionLabel = LabelFactory.Create(contentScrollView.Content.transform, 18, Fonts.Workouts.Roboto400);
			descriptionLabel.name = "descriptionLabel";
			descriptionLabel.Color = Colors.Workouts.Light;
			descriptionLabel.Text = I18n.Workout.Get("workoutSummaryDescription");
			descriptionLabel.Alignment = TextAnchor.MiddleLeft;
			descriptionLabel.TrimSize();

			effortView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
			effortView.name = "effortView";
			effortView.Width = InfoViewWidth;
			// Effort, power, cadence and heart-rate tiles start hidden, while the duration tile is
			// always shown. Set decides which of the others to reveal.
			effortView.Hidden = true;
			
			durationView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
			durationView.name = "durationView";
			durationView.Width = InfoViewWidth;

			powerView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
			powerView.name = "powerView";
			powerView.Width = InfoViewWidth;
			powerView.Hidden = true;

			cadenceView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
			cadenceView.name = "cadenceView";
			cadenceView.Width = InfoViewWidth;
			cadenceView.Hidden = true;

			heartRateView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
			heartRateView.name = "heartRateView";
			heartRateView.Width = InfoViewWidth;
			heartRateView.Hidden = true;

			tabBarView = UIRect.Create<TabBarView>(contentScrollView.Content.transform);
			tabBarView.name = "tabBarView";
			tabBarView.SetTabs(new[]{
				I18n.Workout.Get("effort").ToUpper(),
			});
			tabBarView.SelectTab(0);
			// While the tab bar is hidden, LayoutChildren moves the chart up to the tab bar's top.
			tabBarView.Hidden = true;
			
			workoutEffortChart = UIRect.Create<WorkoutEffortView>(contentScrollView.Content.transform);

			feedbackLabel = LabelFactory.Create(contentScrollView.Content.transform, 56, Fonts.Workouts.BarlowCondensed500);
			feedbackLabel.name = "feedbackLabel";
			feedbackLabel.Color = Colors.Workouts.White;
			feedbackLabel.Text = I18n.Workout.Get("feedback").ToUpper();
			feedbackLabel.TrimSize();

			feedbackView = UIRect.Create<FeedbackView>(contentScrollView.Content.transform);
			feedbackView.name = "feedbackView";
			feedbackView.RatingChangedAction = Controller.RateWorkout;
			// Width minus 320 leaves a 160-unit margin on both sides; LayoutChildren reapplies
			// this on every layout.
			feedbackView.Width = Width - 320;

			#endregion
		}

		#endregion
		
		#region Interface
		
		/// <summary>
		/// Must run after Initialize. It only sets contents and Hidden flags; positions come from
		/// LayoutChildren.
		/// </summary>
		public void Set(
			WorkoutRider mainRider,
			ActivityData activity,
			WorkoutData workout,
			WorkoutEffortPlotData effortData
		) {
			// For FTP tests the effort tile shows the new FTP value only when the test succeeded,
			// and the feedback section is always hidden.
			if (workout.IsFtpTest()) {
				if (activity.FtpTestResult.Success) {
					effortView.Hidden = false;

					var newFtpColor = Colors.Workouts.White;
					effortView.SetTitles(I18n.Workout.Get("newFtpValue"), I18n.Workout.Get("basedOnYourPerformance"));
					effortView.SetContent(Units.FormatPower(activity.FtpTestResult.NewValue), newFtpColor);
				} else {
					effortView.Hidden = true;
				}

				feedbackLabel.Hidden = true;
				feedbackView.Hidden = true;
			} else {
				var effort = 87;
				var effortColor = Colors.Workouts.Malachite;

				effortView.SetTitles(I18n.Workout.Get("effort"), I18n.Workout.Get("basedOnYourPerformance"));
				effortView.SetContent($"{effort} %", effortColor);
			}

			durationView.SetTitles(I18n.Workout.Get("duration"), "");
			durationView.SetContent(TimeFormatter.Format(activity.TotalTime, TimeFormat.Style1));
			
			// A null buffer means there are no samples for that attribute, and the tile stays
			// hidden. Cadence and heart rate follow the same rule.
			var powerBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.Power);
			if (powerBuffer != null) {
				var averagePower = powerBuffer.Average;
				var maxPower = powerBuffer.Maximum;
				
				powerView.Hidden = false;
				SetValueView(powerView, I18n.Workout.Get("averagePower"), averagePower, maxPower, Units.FormatPower);
			}

			var cadenceBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.Cadence);
			if (cadenceBuffer != null) {
				var avgCadence = cadenceBuffer.Average;
				var maxCadence = cadenceBuffer.Maximum;
				
				cadenceView.Hidden = false;
				SetValueView(cadenceView, I18n.Workout.Get("averageCadence"), avgCadence, maxCadence, Units.FormatCadence);
			}

			var heartRateBuffer = mainRider.GetSamplesBuffer(SydenorAttribute.HeartRate);
			if (heartRateBuffer != null) {
				var avgHeartRate = heartRateBuffer.Average;
				var maxHeartRate = heartRateBuffer.Maximum;
				
				heartRateView.Hidden = false;
				SetValueView(heartRateView, I18n.Workout.Get("averageHeartRate"), avgHeartRate, maxHeartRate, Units.FormatHeartRate);
			}

			workoutEffortChart.Set(workout, effortData, WorkoutChartWidth, WorkoutChartHeight);
		}

		/// <summary>
		/// Each value is formatted with the supplied function and upper-cased, and NaN shows as
		/// N/A. For example, a NaN average with a 250 maximum gives N/A as the content and the
		/// formatted 250 in the subtitle.
		/// </summary>
		private void SetValueView(WorkoutDetailLabelView view, string title, double average, double max, System.Func<double, string> valueFormatFunc) {
			var avgStr = double.IsNaN(average)
				? "N/A"
				: valueFormatFunc(average).ToUpper();
			
			var maxStr = double.IsNaN(max)
				? "N/A"
				: valueFormatFunc(max).ToUpper();

			
			// The maximum goes into the subtitle through the localized maximumValueFormat string,
			// and the average becomes the main content.
			view.SetTitles(title, string.Format(I18n.Workout.Get("maximumValueFormat"), maxStr));
			view.SetContent(avgStr);
		}

		public void ShowDiscardWorkoutDialog() {
			// Returns early once the dialog field is set, so repeated clicks do not stack dialogs.
			if (discardWorkoutDialog != null) {
				return;
			}
			
			discardWorkoutDialog = UIRect.Create<BaseDialog>();
			discardWorkoutDialog.SetTitle(I18n.Workout.Get("discardWorkoutDialogTitle").ToUpper());
			discardWorkoutDialog.SetMessage(I18n.Workout.Get("discardWorkoutDialogDescription"));
			
			var cancelAction = new PeldaRia.UI.Dialogs.DialogAction(I18n.Workout.Get("cancel"),
				DialogActionStyle.Cancel, () => HideDialog(discardWorkoutDialog));
			
			var discardAction = new PeldaRia.UI.Dialogs.DialogAction(I18n.Workout.Get("discard"),  
				DialogActionStyle.Destructive, () => {
					Controller.DiscardWorkout();
					HideDialog(discardWorkoutDialog);
					Close();
				});
			
			discardWorkoutDialog.AddAction(cancelAction);
			discardWorkoutDialog.AddAction(discardAction);
			
			discardWorkoutDialog.SetPreferredSize();

			ShowDialog(discardWorkoutDialog, true);
		}
		
		public void ShowUpdateFtpDialog(int newValue) {
			// Same guard as the discard dialog: a second call is ignored once the field is set.
			if (updateFtpDialog != null) {
				return;
			}
			
			updateFtpDialog = UIRect.Create<BaseDialog>();
			updateFtpDialog.SetTitle(I18n.Workout.Get("updateFtpDialogTitle").ToUpper());
			updateFtpDialog.SetMessage(string.Format(I18n.Workout.Get("updateFtpDialogMessage"), Units.FormatPower(newValue)));
			
			var updateAction = new PeldaRia.UI.Dialogs.DialogAction(I18n.Workout.Get("updateFtpDialogUpdateButton"),  
				DialogActionStyle.Default, () => {
					Controller.UpdateFtp();
					HideDialog(updateFtpDialog);
					Close();
				});
			
			var cancelAction = new PeldaRia.UI.Dialogs.DialogAction(I18n.Workout.Get("updateFtpDialogDiscardButton"),
				DialogActionStyle.Cancel, () => {
					HideDialog(updateFtpDialog);
					Close();
				});

			updateFtpDialog.AddAction(updateAction);
			updateFtpDialog.AddAction(cancelAction);
			
			updateFtpDialog.SetPreferredSize();
			
			ShowDialog(updateFtpDialog, true);
		}
		
		#endregion

		protected override void LayoutChildren() {
			base.LayoutChildren();

			// The scroll view fills the area below the top bar, and the content is as wide as the
			// screen, so only height scrolls.
			contentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
			
			contentScrollView.Content.Width = Width;
			
			contentScrollView.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, topBar.Bottom);
			
			titleLabel.Position = new Vector2(160, 80);
			saveButton.Layout(1.0f, 0.0f, 1.0f, 0.0f,  0, 92, 160);
			// Discard is placed relative to save, so save must be laid out first. Discard gets the
			// same vertical center, and its right edge sits 24 units left of save's left edge.
			discardButton.CenterY = saveButton.CenterY;
			discardButton.Right = saveButton.Left - 24;
			
			descriptionLabel.Position = new Vector2(160, 208);

			// All tiles share one row 80 units below the description. A hidden tile still gets the
			// current X but does not advance it. For example, with effort hidden and duration and
			// power visible, duration sits at 160 and power at 160 + 224 + 24 = 408.
			var infoViewY = descriptionLabel.Bottom + 80;
			var infoViewX = 160f;

			effortView.Position = new Vector2(infoViewX, infoViewY);
			if (!effortView.Hidden) {
				infoViewX = effortView.Right + TileSpacing;	
			}
			
			durationView.Position = new Vector2(infoViewX, infoViewY);
			if (!durationView.Hidden) {
				infoViewX = durationView.Right + TileSpacing;	
			}
			
			powerView.Position = new Vector2(infoViewX, infoViewY);
			if (!powerView.Hidden) {
				infoViewX = powerView.Right + TileSpacing;	
			}
			
			cadenceView.Position = new Vector2(infoViewX, infoViewY);
			if (!cadenceView.Hidden) {
				infoViewX = cadenceView.Right + TileSpacing;	
			}
			
			// Heart rate is the last tile, so X is not advanced after it.
			heartRateView.Position = new Vector2(infoViewX, infoViewY);
			
			tabBarView.Left = 160;
			// effortView gets the row's Y even when hidden, so its bottom anchors the tab bar
			// either way.
			tabBarView.Top = effortView.Bottom + 96;
			
			// This overrides the 1600 width that Set applies and keeps the 160-unit margin on both
			// sides.
			workoutEffortChart.Width = Width - 320;

			workoutEffortChart.Left = 160;
			if (!tabBarView.Hidden) {
				workoutEffortChart.Top = tabBarView.Bottom + 48;
			} else {
				workoutEffortChart.Top = tabBarView.Top;
			}

			feedbackLabel.Left = 160;
			feedbackLabel.Top = workoutEffortChart.Bottom + 96;

			feedbackView.Width = Width - 320;
			feedbackView.Left = 160;
			feedbackView.Top = feedbackLabel.Bottom + 48;

			// Content height ends 96 units below the feedback box, which sets the scroll range; a
			// hidden feedback box still counts.
			contentScrollView.Content.Height = feedbackView.Bottom + 96;
		}
	}
}
