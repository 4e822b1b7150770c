/*
 * Builds the workout ride screen: background gradients, value panels, resistance and interval
 * controls, a workout chart with a round marker for current effort, and a large countdown label.
 * Initialize creates the views and hands each view's controller and the button handlers to the
 * WorkoutTrainingScreenController. From then on the controller drives the screen through the
 * public Show, Hide and Update methods. The start, paused and completion dialogs are created on
 * demand and wire their buttons back into that controller.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Training.Controls;
using Sydenor.UI.Workout.Dialogs;
using Sydenor.UI.Workout.Training.Dialogs;
using PeldaRia.UI;
using PeldaRia.UI.Animations;
using System.Collections;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class WorkoutTrainingScreen : BaseTrainingScreen
    {
        private const string MenuButtonIconPath = "Images/Workouts/Icons/icon-menu48";

        private const int ChartWidth = 960;
        private const int ChartHeight = 112;

        private MainTrainingValuesView mainValuesView;
        private WorkoutControlsView workoutControlsView;
        private PerformanceValuesView performanceValuesView;
        private TimeValuesView timeValuesView;
        private EffortView effortView;
        private WorkoutTrainingPlot chart;
        private UIView effortPoint;
        private UIRawImage topGradient;
        private UIRawImage bottomGradient;
        private StartTrainingDialog startTrainingDialog;
        private BaseDialog trainingCompleteDialog;
        private TrainingPausedDialog trainingPausedDialog;
        private UILabel countdownLabel;
        private WorkoutIntervalProgressViewAnimator intervalProgressViewAnimator;

        /// <summary>
        /// The go text shrinks by up to a tenth over one second, while each countdown digit starts
        /// up to half again larger and shrinks back to normal as its second runs out.
        /// </summary>
        private const float StartCountdownTextEffectSizeChange = -0.1f;
        private const float StartCountdownTextEffectDuration = 1.0f;

        private const float CountdownTextEffectSizeChange = 0.5f;

        protected override void Initialize()
        {
            base.Initialize();

            // Both gradients are moved to the first sibling slot, so they sit behind every view
            // created afterward; bottomGradient moves last and ends up first of all.
            topGradient = UIRect.Create<UIRawImage>(transform);
            topGradient.name = "topGradient";
            topGradient.Texture = CreateTopGradient();
            topGradient.SetAsFirstSibling();

            bottomGradient = UIRect.Create<UIRawImage>(transform);
            bottomGradient.name = "bottomGradient";
            bottomGradient.Texture = CreateBottomGradient();
            bottomGradient.SetAsFirstSibling();

            mainValuesView = UIRect.Create<MainTrainingValuesView>(transform);
            // A newly added value view changes the panel's content, so a layout pass is requested
            // to trim and re-centre it above the chart.
            mainValuesView.ValueViewAddedAction = delegate { NeedsLayoutChildren = true; };
            Controller.MailValuesViewController = mainValuesView.Controller;

            performanceValuesView = UIRect.Create<PerformanceValuesView>(transform);
            Controller.PerformanceValuesViewController = performanceValuesView.Controller;

            timeValuesView = UIRect.Create<TimeValuesView>(transform);
            Controller.TimeValuesViewController = timeValuesView.Controller;

            workoutControlsView = UIRect.Create<WorkoutControlsView>(transform);
            // The resistance, skip and pause buttons call straight into the controller, and the
            // screen does no handling of its own for them.
            workoutControlsView.IncreaseResistanceButton.OnClick.AddListener(Controller.IncreaseResistance);
            workoutControlsView.DecreaseResistanceButton.OnClick.AddListener(Controller.DecreaseResistance);
            workoutControlsView.ResetResistanceButton.OnClick.AddListener(Controller.ResetResistance);
            workoutControlsView.SkipIntervalButton.OnClick.AddListener(Controller.SkipInterval);
            workoutControlsView.PauseTrainingButton.OnClick.AddListener(Controller.PauseTraining);
            
            effortView = UIRect.Create<EffortView>(transform);
            Controller.EffortViewController = effortView.Controller;

            intervalProgressViewAnimator = UIRect.Create<WorkoutIntervalProgressViewAnimator>(transform);
            Controller.IntervalProgressViewAnimator = intervalProgressViewAnimator;

            chart = WorkoutTrainingPlot.Create<WorkoutTrainingPlot>(transform);
            chart.Size = new Vector2(ChartWidth, ChartHeight);

            effortPoint = UIRect.Create<UIView>(transform);
            effortPoint.name = "effortPoint";
            effortPoint.BackgroundColor = Colors.Workouts.Black;
            effortPoint.Size = new Vector2(16, 16);
            effortPoint.SetCornerRadius(float.MaxValue);
            effortPoint.BorderWidth = 3f;
            effortPoint.BorderColor = Colors.Workouts.White;

            countdownLabel = UIRect.Create<UILabel>(transform, "countdownLabel");
            countdownLabel.FontSize = 300;
            countdownLabel.FontStyle = FontStyle.Bold;
            countdownLabel.Color = Color.white;
            countdownLabel.Active = false;
        }

        /// <summary>
        /// Typed view of the base class's controller; CreateController here adds a
        /// WorkoutTrainingScreenController, so the cast matches.
        /// </summary>
        public WorkoutTrainingScreenController Controller => controller as WorkoutTrainingScreenController;

        protected override BaseTrainingScreenController CreateController()
        {
            return AddComponent<WorkoutTrainingScreenController>();
        }

        protected override UIButton CreateMenuButton()
        {
            var menuButton = ButtonFactory.Workouts.Create(transform, string.Empty, Resources.Load<Sprite>(MenuButtonIconPath), ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Square, IconPosition.Left);
            menuButton.name = "menuButton";

            menuButton.Image.Color = Colors.Workouts.Black;
            menuButton.Image.Size = menuButton.Image.NativeSize / 2f;
            menuButton.BackgroundColor = Colors.Workouts.White;
            menuButton.Size = new Vector2(48, 48);
            return menuButton;
        }
        
        /// <summary>
        /// The controller uses this during FTP tests to lock skipping and pausing while the current
        /// interval's Id is -1.
        /// </summary>
        public void SetSkipAndPauseEnabled(bool enabled)
        {
            workoutControlsView.SkipIntervalButton.Interactable = enabled;
            workoutControlsView.PauseTrainingButton.Interactable = enabled;
        }

        public void ShowStartTrainingDialog()
        {
            // Guards against stacking a second start dialog while one still exists.
            if (startTrainingDialog != null)
            {
                return;
            }

            startTrainingDialog = UIRect.Create<StartTrainingDialog>();
            startTrainingDialog.StartAction = delegate {
                Controller.StartTraining();
                HideDialog(startTrainingDialog); 
            };
            startTrainingDialog.SetPreferredSize();
            ShowDialog(startTrainingDialog);
        }

        private IEnumerator ShowStartText()
        {
            // Runs as a coroutine once the countdown reaches zero: it swaps the digit for the go
            // text, animates the scale offset from 0 toward -0.1 over one second, then hides the
            // label.
            countdownLabel.Text = I18n.Training.Get("trainingCountdownGoLabel");

            var floatAnim = new FloatAnimation(0f, StartCountdownTextEffectSizeChange, StartCountdownTextEffectDuration);
            while (!floatAnim.IsFinished)
            {
                // The screen may be torn down mid-animation, and checking each frame ends the
                // coroutine before it touches a destroyed label.
                if (countdownLabel.IsDestroyed())
                {
                    yield break;
                }

                LayoutCountdown((float)floatAnim.GetValue());
                yield return null;
            }
            
            if (countdownLabel.IsDestroyed())
            {
                yield break;
            }
            
            countdownLabel.Active = false;
        }
        
        private void LayoutCountdown(float ratio)
        {
            // The scale is 1 plus ratio, so a ratio of 0.35 gives 1.35 and -0.1 gives 0.9.
            countdownLabel.SetScale(1 + ratio);
            countdownLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }

        public void ShowCountdown(float timeToStart)
        {
            countdownLabel.Active = true;
            // The digit is the whole seconds left plus one, so 2.7 shows 3 and 0.4 shows 1.
            countdownLabel.Text = $"{(int)timeToStart + 1}";
            
            // The fractional part drives the pulse: at 2.7 the ratio is 0.7 × 0.5 = 0.35. It falls
            // toward 0 as the second ends, then jumps back up when the next digit appears.
            var ratio = (timeToStart - (int)timeToStart) * CountdownTextEffectSizeChange;
            LayoutCountdown(ratio);

            // The controller calls this every frame while counting. It resets its countdown on the
            // first frame at or below zero, so the go text coroutine starts once per countdown.
            if (timeToStart <= 0)
            {
                StartCoroutine(ShowStartText());
            }
        }

        public void HideStartTrainingDialog()
        {
            HideDialog(startTrainingDialog);
        }

        public void ShowTrainingCompleteDialog()
        {
            if (trainingCompleteDialog != null)
            {
                return;
            }

            // The dialog is a plain BaseDialog with only a title and message; the controller
            // closes the screen five seconds after showing it.
            trainingCompleteDialog = UIRect.Create<BaseDialog>();
            trainingCompleteDialog.SetTitle(I18n.Workout.Get("workoutComplete").ToUpper());
            trainingCompleteDialog.SetMessage(I18n.Workout.Get("workoutCompleteDescription"));
            trainingCompleteDialog.SetPreferredSize();
            ShowDialog(trainingCompleteDialog);
        }

        public void HideTrainingCompleteDialog()
        {
            HideDialog(trainingCompleteDialog);
        }
        
        public void ShowTrainingPausedDialog()
        {
            if (trainingPausedDialog != null)
            {
                return;
            }

            trainingPausedDialog = UIRect.Create<TrainingPausedDialog>();
            // Exit closes the controller, which ends the ride and opens the activity details.
            // Resume does not resume directly: it rearms the three-second countdown, and the
            // controller resumes the paused training when that reaches zero.
            trainingPausedDialog.ExitAction = delegate
            {
                Controller.Close();
                HideDialog(trainingPausedDialog);
            };
            trainingPausedDialog.ResumeAction = delegate
            {
                Controller.StartCountdown();
                HideDialog(trainingPausedDialog);
            };
            trainingPausedDialog.SetPreferredSize();
            ShowDialog(trainingPausedDialog);
        }

        public void HideTrainingPausedDialog()
        {
            HideDialog(trainingPausedDialog);
        }

        public void UpdateChart(WorkoutData workoutOrig, WorkoutData workoutModif, WorkoutEffortPlotData effortData)
        {
            // Generate chart for first time
            if (chart.Texture == null)
            {
                // Which path runs depends on whether the chart has a texture yet; only the first
                // call passes the fixed 960 by 112 size.
                chart.Generate(workoutOrig, workoutModif, effortData, ChartWidth, ChartHeight);
            }
            // Update chart
            else
            {
                chart.UpdatePlot(workoutOrig, workoutModif, effortData);
            }
        }

        public void UpdatePositionMarker(double time, double value, float animationDuration = 0)
        {
            // Time and value are mapped to chart pixels. The Y is flipped with chart.Height -
            // chartY, and half the marker size is subtracted so its centre lands on the point.
            // With chartX 480, chartY 56 and a 16-pixel marker, the offset from the chart's
            // position is (472, 48).
            float chartX = chart.GetX((float)time);
            float chartY = chart.GetY((float)value);

            var position = chart.Position + new Vector2(chartX, chart.Height - chartY) - effortPoint.Size / 2;
            
            // Update without animation
            if (animationDuration <= 0)
            {
                // Stopping any running animation first keeps it from pulling the marker away from
                // the position set here.
                effortPoint.StopPositionAnimation();
                effortPoint.Position = position;
                return;
            }

            // Update with animation
            effortPoint.SetPositionAnimated(position, animationDuration, Mathf.Lerp);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            menuButton.Layout(1, 0, 1, 0, 0, 24, 24, 0);

            // The gradient textures are one pixel wide, so here they are stretched across the full
            // width; the bottom one is placed with its lower edge on the screen's bottom.
            topGradient.Size = new Vector2(Width, 240);
            topGradient.Position = new Vector2(0, 0);

            bottomGradient.Size = new Vector2(Width, 320);
            bottomGradient.Left = 0;
            bottomGradient.Bottom = Height;

            // The chart is pinned to the bottom and centred, and it must be placed before
            // LayoutPositionMarker, which reads chart.Position.
            chart.Bottom = Height;
            chart.CenterX = Width / 2f;

            Controller.LayoutPositionMarker();

            mainValuesView.TrimSize();
            mainValuesView.CenterX = Width / 2f;
            mainValuesView.Bottom = chart.Top - 16;

            performanceValuesView.Layout(0, 1, 0, 1, 24, 0, 0, 24);
            timeValuesView.Layout(1, 1, 1, 1, 0, 0, 24, 24);

            workoutControlsView.TrimSize();
            workoutControlsView.Layout(1, 0.5f, 1, 0.5f, 0, 0, 24, 0);

            effortView.Layout(0, 0.5f, 0, 0.5f, 24, 0, 0, 0);

            intervalProgressViewAnimator.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
            
            // The countdown label covers the whole screen, and LayoutCountdown scales it in place
            // from there.
            countdownLabel.Size = Size;
        }

        private Texture2D CreateTopGradient()
        {
            return CreateGradient(256, Colors.Workouts.Black0, Colors.Workouts.Black48);
        }

        private Texture2D CreateBottomGradient()
        {
            return CreateGradient(512, Colors.Workouts.Black72, Colors.Workouts.Black0);
        }

        private Texture2D CreateGradient(int size, Color color1, Color color2)
        {
            // Builds a texture one pixel wide and size pixels tall from the eased colour array.
            // SetPixels fills it starting at the bottom row, Clamp keeps the two ends from
            // bleeding into each other when stretched, and Apply uploads the pixels.
            var gradient = PeldaRia.Utils.Drawing.Graphics2DUtils.GetEasedLinearGradient(size, color1, color2, EasingFunction.Ease.EaseInOutSine);
            var texture = new Texture2D(1, size, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.SetPixels(gradient);
            texture.Apply();
            return texture;
        }
    }
}
