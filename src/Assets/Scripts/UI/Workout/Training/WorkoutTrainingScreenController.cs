/*
 * Runs a workout ride. Awake fetches the device manager, Initialize computes the watts-to-workout
 * scale and a deep copy of the workout, and InitTraining creates the training and the effort data
 * shared with the chart. Start shows the start dialog, and starting arms a three-second countdown
 * that UpdateCountdown turns into the actual start or a resume. Every frame, Update advances the
 * training, the countdown, and the throttled chart and marker. Resistance changes and skips edit
 * only the copy, so the chart can draw the planned workout against the adjusted one.
 */
using Caliburn.Micro;
using fastJSON;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Menu;
using Sydenor.UI.Workout.Activity;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Dialogs;
using PeldaRia.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend;
using UnityEngine;
using UnityEngine.CrashReportHandler;

namespace Sydenor.UI.Workout.Training
{
    public class WorkoutTrainingScreenController : BaseTrainingScreenController
    {
        private const string CrashReportWorkoutTrainingKey = "workout_training";
        
        /// <summary>
        /// Each resistance press moves the multiplier by 0.1, for example from 1.0 to 1.1, and
        /// ResetResistance sets it back to 1.
        /// </summary>
        private const double EffortMultiplicatorStep = 0.1;
        private const float UpdatePositionMarkerInterval = 1f;
        private const float UpdateChartInterval = 1f;

        private const int CountdownTimeSeconds = 3;

        /// <summary>
        /// float.MinValue marks that no countdown is running. StartCountdown arms it only from that
        /// state, and UpdateCountdown treats any value at or below zero as idle.
        /// </summary>
        private float countdown = float.MinValue;
        /// <summary>
        /// The same list object is handed to effortData.Skips, so skips recorded here reach the
        /// chart and the activity screen.
        /// </summary>
        private List<WorkoutIntervalSkip> skips = new List<WorkoutIntervalSkip>();
        private DeviceSetManager deviceSetManager;
        private WorkoutData workoutDataModif;
        private WorkoutEffortPlotData effortData;
        /// <summary>
        /// Factor that turns watts into the workout's own units, computed for 1 watt so power
        /// readings can simply be multiplied by it.
        /// </summary>
        private double workoutValueScale = 1;
        /// <summary>
        /// Starting at double.MinValue makes Time minus it enormous, so the first throttled update
        /// fires at once.
        /// </summary>
        private double lastUpdatePositionMarkerTrainingTime = double.MinValue;
        private double lastUpdateChartTrainingTime = double.MinValue;
        public WorkoutIntervalProgressViewAnimator IntervalProgressViewAnimator;
        
        public MainTrainingValuesViewController MailValuesViewController { get; set; }
        public PerformanceValuesViewController PerformanceValuesViewController { get; set; }
        public TimeValuesViewController TimeValuesViewController { get; set; }
        public EffortViewController EffortViewController { get; set; }

        protected WorkoutTrainingScreen Screen => screen as WorkoutTrainingScreen;
        private WorkoutTraining Training => training as WorkoutTraining;
        private WorkoutData WorkoutData => settings?.Workout;
        /// <summary>
        /// Unspecified when there is no bike device set.
        /// </summary>
        private BikeType SelectedBikeType => deviceSetManager.BikeDeviceSet?.BikeType ?? BikeType.Unspecified;

        
        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName(CrashReportWorkoutTrainingKey);
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        protected override void Start()
        {
            base.Start();

            InvokeRepeating(nameof(TryAutoStartTraining), TryAutoStartDelay, TryAutoStartInterval);

            Screen.ShowStartTrainingDialog();
            // Draws the chart and marker once right away, without waiting for the one-second
            // throttle.
            DoUpdateChart();
            DoUpdatePositionMarker();
        }

        protected override void Update()
        {
            base.Update();

            // The training is advanced first so the countdown, chart and marker all read this
            // frame's times.
            UpdateTraining();
            UpdateCountdown();
            UpdateChart();
            UpdatePositionMarker();
        }

        public override void Initialize(TrainingScreenSettings settings)
        {
            base.Initialize(settings);

            // Playback helper
            playbackHelper = new TrainingPlaybackHelper(video, arController);

            // Scale
            workoutValueScale = WorkoutHelper.ConvertWattsToWorkoutUnits(1, WorkoutData.Type, Training.MainRider.Weight, Training.MainRider.Ftp);
            // fastJSON's deep copy lets skips and resistance changes rewrite intervals without
            // touching the workout in settings, which stays the base that multipliers are applied
            // to.
            workoutDataModif = JSON.DeepCopy(WorkoutData);
        }

        public override void Close()
        {
            log.Info("Closing workout training screen");
            
            // The ride is finished before analytics are sent and the screen is closed, and the
            // activity is built last from the finished training.
            FinishTraining();
            analytics.Send();
            base.Close();
            CreateActivityAndShowDetailScreen();
        }

        private void UpdateCountdown()
        {
            // Nothing advances while idle or while this screen is not on top; the countdown keeps
            // its value until the screen is on top again.
            if (countdown <= 0 || !screen.IsOnTop)
            {
                return;
            }

            if (!training.IsPrepared && !training.IsPaused)
            {
                return;
            }

            countdown -= Time.deltaTime;
            Screen.ShowCountdown(countdown);

            if (countdown <= 0)
            {
                // Resetting to the sentinel in the same frame keeps the start or resume below from
                // firing again.
                countdown = float.MinValue;

                if (training.IsPaused)
                {
                    ResumeTraining();
                }
                else if (training.IsPrepared)
                {
                    DoStartTrainingInternal();
                }
            }
        }

        public void StartCountdown()
        {
            if (countdown == float.MinValue)
            {
                countdown = CountdownTimeSeconds;
            }
        }

        public override void ShowMenu()
        {
            // The menu hides video, map and statistics and drops the find-rider and lap buttons;
            // its end-ride action calls EndRide.
            var screen = UIScreen.CreateScreen<MenuScreen, MenuScreenDesktop, MenuScreenMobile, MenuScreenDesktop>();

            var controller = screen.Controller;

            screen.Video.Active = false;
            screen.Map.Active = false;
            screen.Statistics.Active = false;
            screen.RemoveFindRiderButton();
            screen.RemoveLapButton();

            controller.EndRideAction = EndRide;
            controller.Workout = true;

            ScreensController.Push(screen);
        }

        private void DoStartTrainingInternal()
        {
            // If the training refuses to start, nothing below runs: no event handlers, no rider on
            // the views and no interval preparation.
            if (!training.Start())
            {
                return;
            }

            playbackHelper?.Resume();
            
            CrashReportHandler.SetUserMetadata(CrashReportWorkoutTrainingKey, "YES");

            // These handlers are removed again in DoFinishTraining.
            Training.MainRider.FinishLineCrossed += MainRider_FinishLineCrossed;
            Training.TrainingCompleted += Training_TrainingCompleted;

            MailValuesViewController.Rider = Training.MainRider;
            PerformanceValuesViewController.Rider = Training.MainRider;
            TimeValuesViewController.Rider = Training.MainRider;
            EffortViewController.Rider = Training.MainRider;
            IntervalProgressViewAnimator.PrepareIntervals(Training.WorkoutTime, WorkoutData, Training.MainRider.Weight, Training.MainRider.Ftp);
        }

        protected override void DoStartTraining()
        {
            // A start request from the base class only arms the countdown; DoStartTrainingInternal
            // starts the ride three seconds later.
            StartCountdown();
            Screen.HideStartTrainingDialog();
        }

        protected override void DoFinishTraining()
        {
            CrashReportHandler.SetUserMetadata(CrashReportWorkoutTrainingKey, "NO");
            
            Training.MainRider.FinishLineCrossed -= MainRider_FinishLineCrossed;
            Training.TrainingCompleted -= Training_TrainingCompleted;
            Training.RiderAdded -= Training_RiderAdded;
            Training.RiderRemoved -= Training_RiderRemoved;

            MailValuesViewController.Rider = null;
            PerformanceValuesViewController.Rider = null;
            TimeValuesViewController.Rider = null;
        }

        public void IncreaseResistance()
        {
            SetEffortMultiplicator(Training.EffortMultiplicator + EffortMultiplicatorStep);
        }

        public void DecreaseResistance()
        {
            SetEffortMultiplicator(Training.EffortMultiplicator - EffortMultiplicatorStep);
        }

        public void ResetResistance()
        {
            SetEffortMultiplicator(1);
        }

        public void EndRide()
        {
            // In an FTP test whose current interval has Id -1, ending the ride closes the screen
            // at once. Every other case pauses, which shows the paused dialog with exit and
            // resume.
            if (Training.Workout.IsFtpTest() && Training.CurrentInterval.Id == -1)
            {
                Close();
            } 
            else
            {
                PauseTraining();
            }
        }

        public void SkipInterval()
        {
            // SkipInterval on the copy returns the skipped interval's index, or -1 if nothing was
            // skipped. Both clocks and the duration are recorded, and the training jumps ahead by
            // that duration; skipping a 300-second interval calls Training.Skip(300).
            var id = workoutDataModif.SkipInterval(Training.WorkoutTime);
            if (id != -1)
            {
                var dur = workoutDataModif.Intervals[id].Duration;
                Training.GetTimes(out var trainingTime, out var workoutTime);
                var skip = new WorkoutIntervalSkip()
                {
                    TrainingTime = trainingTime,
                    WorkoutTime = workoutTime,
                    Duration = dur
                };
                skips.Add(skip);
                Training.Skip(dur);
                DoUpdateChart();
                DoUpdatePositionMarker();
            }
        }

        public void LayoutPositionMarker()
        {
            DoUpdatePositionMarker();
        }

        private void SetEffortMultiplicator(double value)
        {
            // Training.SetEffortMultiplicator reports whether it accepted the value, and a
            // rejected value leaves the copy and the chart untouched.
            if (Training.SetEffortMultiplicator(value))
            {
                DoSetEffortMultiplicator();
            }
        }

        private void DoSetEffortMultiplicator()
        {
            double workoutTime = Training.WorkoutTime;
            var valueFunc = Training.TargetValueFunc;

            // Insert
            var index = workoutDataModif.SplitInterval(workoutTime);
            // SplitInterval cuts the copy at the current workout time and returns an index, or -1
            // when nothing was split, in which case nothing is changed.
            if (index != -1)
            {
                // Set new value to current interval
                var interval = WorkoutData.GetInterval(workoutTime);
                // Values come from the original workout times the new multiplier, not from the
                // copy, so changes never compound. A target of 200 becomes 220 at 1.1 and 240 at
                // 1.2, not 264.
                var value = valueFunc(interval) * Training.EffortMultiplicator;
                workoutDataModif.SetValueAt(index, value);

                // Each later interval whose Id still exists in the original is rescaled the same
                // way. Intervals before the split keep their earlier values, and intervals with no
                // original match are left alone.
                for (var i = index + 1; i < workoutDataModif.Intervals.Count; i++)
                {
                    var intv = workoutDataModif.Intervals[i];
                    interval = WorkoutData.GetIntervalWithId(intv.Id);
                    if (interval != null)
                    {
                        value = valueFunc(interval) * Training.EffortMultiplicator;
                        workoutDataModif.SetValueAt(i, value);
                    }
                }

                DoUpdateChart();
                DoUpdatePositionMarker();
                IntervalProgressViewAnimator.UpdateCurrentMultiplicator((float) Training.EffortMultiplicator);
            }
        }

        protected override void DoPauseTraining()
        {
            base.DoPauseTraining();
            Screen.ShowTrainingPausedDialog();
        }

        protected override void DoResumeTraining()
        {
            Screen.HideTrainingPausedDialog();
        }

        protected override void InitAnalytics()
        {
            analytics = new TrainingScreenAnalytics(nameof(WorkoutTrainingScreen));
        }

        protected override void InitTraining()
        {
            training = trainingManager.CreateWorkoutTraining(WorkoutData, RouteData, SelectedSportProfile, SelectedBikeType);

            Training.RiderAdded += Training_RiderAdded;
            Training.RiderRemoved += Training_RiderRemoved;
            // Riders already present are registered now, and later ones arrive through the
            // RiderAdded handler.
            foreach (var item in Training.AllRiders)
            {
                updateResolver.AddRider(item);
            }

            movingChecker = new MovingChecker(Training.MainRider, deviceSetManager, new TimeSpan())
            {
                MovingChangedAction = OnMovingChanged
            };

            effortData = new WorkoutEffortPlotData()
            {
                PowerSamples = Training.MainRider.PowerBuffer?.Samples,
                Skips = skips,
                Ftp = Training.MainRider.Ftp,
                Weight = Training.MainRider.Weight
            };
        }

        protected override void InitMovingChekcer()
        {
            movingChecker = new MovingChecker(Training.MainRider, deviceSetManager, new TimeSpan())
            {
                MovingChangedAction = OnMovingChanged
            };
        }

        protected override void InitVideo()
        {
            base.InitVideo();
            if (video != null)
            {
                video.Rider = Training?.MainRider;
            }
        }

        private void UpdateTraining()
        {
            Training.Update();
            CheckAndSetEffortDataPower();

            // Update all participants
            updateResolver.Update(Training.MainRider.UserId);
            
            CheckAndPerformAutoPause();
            IntervalProgressViewAnimator.UpdateAnimator(Training.WorkoutTime);

            // Update buttons states
            if (Training.Workout.IsFtpTest())
            {
                // During FTP tests, skip and pause are enabled only while the current interval's
                // Id is not -1.
                Screen.SetSkipAndPauseEnabled(Training.CurrentInterval.Id != -1);
            }
        }

        private void MainRider_FinishLineCrossed(IRouteRider rider)
        {
            // Crossing the finish line sends the rider back to the start, so the route repeats.
            rider.BackToStart();
        }

        private void Training_TrainingCompleted(object sender, EventArgs e)
        {
            Screen.ShowTrainingCompleteDialog();
            FinishTraining();
            // Close runs five seconds later through Unity's Invoke, and the completion dialog
            // stays visible until then.
            Invoke(nameof(Close), 5);
        }

        private void Training_RiderRemoved(int riderId)
        {
            updateResolver.RemoveRider(riderId);
        }

        private void Training_RiderAdded(IRouteRider rider)
        {
            updateResolver.AddRider(rider);
        }

        private void ShowActivityDetailScreen(ActivityData activity)
        {
            var screen = UIScreen.CreateScreen<ActivityDetailScreen, ActivityDetailScreen, ActivityDetailScreen, ActivityDetailScreen>();

            try
            {
                // The screen stack is reset to its first screen before the detail screen is
                // pushed; any exception here is logged instead of thrown.
                ScreensController.PopToFirst();
                screen.Controller.SetActivityData(Training, activity, effortData);
                ScreensController.Push(screen);
            }
            catch (Exception exception)
            {
                log.Error(exception, "Unable to show activity detail");
            }
        }

        protected override void CheckAndPerformAutoPause()
        {
            // Auto-pause is not checked while Training.Time is below 5.
            if (Training.Time < 5)
            {
                return;
            }

            base.CheckAndPerformAutoPause();
        }

        protected override void CreateActivityAndShowDetailScreen()
        {
            if (CreateActivity(out var activity, out _))
            {
                if (WorkoutData.IsFtpTest())
                {
                    // The new FTP is 95% of the peak power over the measured interval, rounded, so
                    // a 300 W peak gives 285. A NaN peak marks the test as unsuccessful.
                    var peakPower = Training.MainRider.GetPeakPower(WorkoutManager.FtpTestMeasuredIntervalDuration);

                    if (!double.IsNaN(peakPower))
                    {
                        activity.FtpTestResult = new ActivityFtpTestResult()
                        {
                            Success = true,
                            NewValue = (int)Math.Round(peakPower * 0.95),
                        };
                    }
                    else
                    {
                        activity.FtpTestResult = new ActivityFtpTestResult()
                        {
                            Success = false,
                        };
                    }                    
                }

                ShowActivityDetailScreen(activity);
            }
        }

        protected override void OnMovingChanged(bool moving)
        {
            // The training resumes only when auto-resume is on and the rider starts moving during
            // a pause; any movement also clears the auto-paused flag.
            if (training != null && training.IsPaused && moving && autoResume)
            {
                ResumeTraining();
            }

            if (moving)
            {
                autoPaused = false;
            }
        }

        private void CheckAndSetEffortDataPower()
        {
            var data = effortData;
            // Power samples are attached as soon as the buffer appears, so the effort plot can
            // start drawing.
            if (data.PowerSamples == null)
            {
                data.PowerSamples = Training.MainRider.PowerBuffer?.Samples;
            }
        }

        private void UpdateChart()
        {
            // The chart is redrawn once more than UpdateChartInterval of training time has passed
            // since the last draw.
            if (Training.Time - lastUpdateChartTrainingTime > UpdateChartInterval)
            {
                DoUpdateChart();
            }
        }

        private void DoUpdateChart()
        {
            Screen.UpdateChart(WorkoutData, workoutDataModif, effortData);
            lastUpdateChartTrainingTime = Training.Time;
        }

        private void UpdatePositionMarker()
        {
            if (Training.Time - lastUpdatePositionMarkerTrainingTime > UpdatePositionMarkerInterval)
            {
                // Throttled updates animate the marker over one second, while direct calls pass
                // zero and move it at once.
                DoUpdatePositionMarker(1);
            }
        }

        private void DoUpdatePositionMarker(float animationDuration = 0)
        {
            double workoutTime = Training.WorkoutTime;

            double value = Training.MainRider.GetCurrentValue(SydenorAttribute.Power);
            // A missing power reading is plotted as zero instead of NaN.
            if (double.IsNaN(value))
            {
                value = 0;
            }

            double workoutValue = value * workoutValueScale;
            Screen.UpdatePositionMarker(workoutTime, workoutValue, animationDuration);

            lastUpdatePositionMarkerTrainingTime = Training.Time;
        }
    }
}
