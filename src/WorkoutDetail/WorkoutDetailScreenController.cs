/*
 * Drives the workout detail screen. It fills the screen with a workout, its recommended or
 * user-chosen route, the user's past efforts and other workouts from the same category, and it
 * starts training. Set performs the first fill. Route choices and route-detail refreshes arrive as
 * messages and update routeId and routeDetail, which the training start later reuses. Starting
 * training runs checks in order: workout type, FTP target, devices, subscription, route and AR
 * data, all under one cancellation token source. While that source is non-null, it blocks both a
 * second start and route refreshes. A failed check shows a flash message and leaves the screen
 * open.
 */
using Caliburn.Micro;
using Sydenor.Backend.AR;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Device;
using Sydenor.UI.Training;
using Sydenor.UI.Workout.FlashMessage;
using Sydenor.UI.Workout.SelectRoute;
using Sydenor.UI.Workout.Training;
using PeldaRia;
using PeldaRia.AR;
using PeldaRia.UI;
using System;
using System.Threading;
using System.Threading.Tasks;
using IoC = Caliburn.Micro.IoC;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class WorkoutDetailScreenController : BaseScreenController,
        IHandle<RouteSelectedMessage>,
        IHandle<RouteDetailRefreshedMessage>
    {
        /// <summary>
        /// Starts invalid. Only SetTargetFtp stores a valid value, and an FTP-test workout refuses
        /// to start while this stays InvalidFtp.
        /// </summary>
        int targetFtp = InvalidFtp;

        const int InvalidFtp = -1;

        #region Fields
        WorkoutManager workoutManager;
        RouteManager routeManager;
        IUserManager userManager;
        ARManager arManager;
        DeviceSetManager deviceSetManager;
        UserData user;

        WorkoutDetailScreen screen;

        WorkoutData workout;
        RouteDetailData routeDetail;

        /// <summary>
        /// Set by SetRecommendedRoute and by both message handlers. The training start fetches
        /// fresh route detail for this id.
        /// </summary>
        int routeId; // selected route if not null, recommended if null
        int categoryId;

        /// <summary>
        /// A non-null source means a training start is in progress.
        /// ReleaseStartCancellationTokenSource resets both fields together.
        /// </summary>
        CancellationToken startCancellationToken;
        CancellationTokenSource startCancellationTokenSource;
        #endregion

        #region Lifecycle
        protected override void Awake()
        {
            base.Awake();

            workoutManager = IoC.Get<WorkoutManager>();
            userManager = IoC.Get<IUserManager>();
            routeManager = IoC.Get<RouteManager>();
            arManager = IoC.Get<ARManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            screen = GetComponent<WorkoutDetailScreen>();
            // The user is read once here. SetWorkoutEfforts uses this copy's Username, whereas
            // ShowRoute asks the user manager again for the unit system.
            user = userManager.GetUser();
            deviceSetManager.UpdateCrashReports();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Callers cannot await this async void method. The workout and route appear at once, while
        /// efforts and similar workouts fill in after the effort request returns.
        /// </summary>
        public async void Set(WorkoutData workout, int categoryId, int? targetFtp = null)
        {
            this.workout = workout;
            this.categoryId = categoryId;

            screen.SetWorkout(workout, targetFtp);
            SetRecommendedRoute();

            // A categoryId equal to InvalidFtp (-1) stops here, so neither efforts nor similar
            // workouts are loaded.
            if (categoryId == InvalidFtp)
            {
                return;
            }

            await SetWorkoutEfforts();

            // The screen may have been destroyed during the await, so it is checked again before
            // being touched.
            if (IsDestroyed)
            {
                return;
            }

            SetSimilarWorkouts();
        }

        /// <summary>
        /// Replaces this screen by popping it and pushing a new detail screen for the other workout
        /// in the same category. No targetFtp is passed to the new screen.
        /// </summary>
        public void ChangeWorkout(WorkoutData workout)
        {
            ScreensController.Pop();

            var screen = UIScreen.CreateScreen<WorkoutDetailScreen>();
            screen.Controller.Set(workout, categoryId);

            ScreensController.Push(screen);
        }

        private void SetSimilarWorkouts()
        {
            var workouts = workoutManager.GetCategoryItems(categoryId, out _).ToList();

            // The workout being shown is removed by Id so it does not appear among its own similar
            // workouts.
            workouts.RemoveAll(w => w.Id == workout.Id);

            screen.SetSimilarWorkouts(workouts);
        }

        private async Task SetWorkoutEfforts()
        {
            List<WorkoutEffortData> efforts = await workoutManager.GetWorkoutEfforts(workout.Id, user.Username);

            if (IsDestroyed)
            {
                return;
            }

            screen.SetWorkoutEfforts(efforts);
        }

        private void ShowDefaultRecommendedRoute()
        {
            ShowRoute(WorkoutManager.GetDefaultRecommendedRoute(), false);
        }

        private void ShowRoute(RouteInfoData route, bool isSelectedRoute)
        {
            screen.SetRoute(route, userManager.GetUser().UnitSystem, isSelectedRoute);
        }

        /// <summary>
        /// A RecommendedRouteId of 0 means there is none, so the default route id is used and
        /// shown. A cached route detail is shown straight away. Otherwise a progress overlay is
        /// shown, and its cancel action closes the whole screen. The RouteDetailRefreshedMessage
        /// handler hides that overlay when detail for this routeId arrives.
        /// </summary>
        private void SetRecommendedRoute()
        {
            if (workout.RecommendedRouteId == 0)
            {
                routeId = WorkoutManager.GetDefaultRecommendedRouteId();
                ShowDefaultRecommendedRoute();
                return;
            }

            routeId = workout.RecommendedRouteId;

            routeDetail = routeManager.GetRouteDetail(routeId);

            if (routeDetail != null)
            {
                ShowRoute(routeDetail.RouteInfo, false);
            }
            else
            {
                ShowProgress(CancelLoadDetail);
                SetProgressLabel(I18n.Workout.Get("loadingWorkout"));
            }
        }

        /// <summary>
        /// A valid target rebuilds the workout as an FTP test with the same Id. The first and last
        /// interval durations become the start and end spans, so Intervals must not be empty, since
        /// First and Last throw on an empty sequence. An invalid target marks targetFtp invalid and
        /// shows the error, keeping the previous workout.
        /// </summary>
        public void SetTargetFtp(int targetFtp)
        {
            if (UserData.MmdFtp.IsValid(targetFtp))
            {
                this.targetFtp = targetFtp;

                var intervalStart = TimeSpan.FromSeconds(workout.Intervals.First().Duration);
                var intervalEnd = TimeSpan.FromSeconds(workout.Intervals.Last().Duration);

                workout = WorkoutManager.CreateFtpTest(workout.Id, targetFtp, intervalStart, intervalEnd);

                screen.ShowTargetFtpErrorMessage(false);
                screen.SetWorkout(workout, targetFtp);
            }
            else
            {
                this.targetFtp = InvalidFtp;
                screen.ShowTargetFtpErrorMessage(true);
            }
        }

        public void ChangeRoute()
        {
            var screen = UIScreen.CreateScreen<SelectRouteScreen>();
            ScreensController.Push(screen);
        }
        #endregion

        /// <summary>
        /// The Lorvavo build always opens its own device screen. Otherwise, if any source device is
        /// already paired, the paired-devices screen opens. With no paired devices, the autoscan
        /// screen opens.
        /// </summary>
        private void ShowDevicesScreen(bool startWorkoutAfter)
        {
            if (BuildConfig.IsLorvavoApp)
            {
                ScreensController.Push(UIRect.Create<LorvaVoDeviceScreen>());
                return;
            }

            if (deviceSetManager.DeviceSet.SourceDevices.Any())
            {
                ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(SportProfile.Cycling));
            }
            else
            {
                var deviceScreen = UIRect.Create<AutoscanScreen>();

                if (startWorkoutAfter)
                {
                    // Only the autoscan path reruns the training start when scanning finishes, and
                    // only if the caller asked for it.
                    deviceScreen.GetController<AutoscanScreenController>()
                        .StartTrainingAction = async () => await CheckAndShowWorkoutTrainingScreen();
                }

                ScreensController.Push(deviceScreen);
            }
        }
        #region Start training
        private void CancelStart()
        {
            // This is the progress overlay's cancel action. The cancellation surfaces as an
            // OperationCanceledException from the awaited start steps.
            startCancellationTokenSource?.Cancel();
        }

        private void CancelLoadDetail()
        {
            // Cancelling the initial route load closes the whole detail screen.
            screen.Close();
        }

        private void ReleaseStartCancellationTokenSource()
        {
            log.Info("Releasing token");
            startCancellationTokenSource?.Dispose();
            startCancellationTokenSource = null;
            startCancellationToken = CancellationToken.None;
        }

        public async Task CheckAndShowWorkoutTrainingScreen()
        {
            if (workout.Type == WorkoutType.Slope)
            {
                WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("workoutTypeNotSupported")).Show();
                return;
            }

            if (workout.IsFtpTest() && targetFtp == InvalidFtp)
            {
                WorkoutFlashMessageFactory.CreateError(I18n.Workout.Get("targetFtpOutOfRangeErrorMessage", UserData.MmdFtp.Min, UserData.MmdFtp.Max)).Show();
                return;
            }

            // A non-null source means a start is already running, so a repeated tap is ignored.
            if (startCancellationTokenSource != null)
            {
                log.Warn("Tries to run workout training again");
                return;
            }

            // When devices are not ready, the device screen opens instead. Through its autoscan
            // callback, the start can then be tried again.
            if (!deviceSetManager.DeviceSet.ReadyForTraining)
            {
                ShowDevicesScreen(true);
                return;
            }

            ShowProgress(CancelStart);
            SetProgressLabel(I18n.Dashboard.Get("loadingProgressLabel"));

            // The source is created after the overlay appears, so the overlay's CancelStart
            // cancels this token.
            startCancellationTokenSource = new CancellationTokenSource();
            startCancellationToken = startCancellationTokenSource.Token;

            ARData arData = null;
            bool initialized = false;
            try
            {

                // The order matters. The subscription check needs no network. The route check may
                // replace routeDetail. The AR load then reads routeDetail.RouteInfo, so it must
                // follow a route check that succeeded.
                CheckSubscriptionWithExit();
                await CheckRouteWithExit(routeId, startCancellationToken);
                arData = await LoadArDataWithExit(startCancellationToken);

                initialized = true;
            }
            catch (EnterWorkoutException ex)
            {
                WorkoutFlashMessageFactory.CreateError(ex.LocalizedDescription).Show();
            }
            catch (OperationCanceledException)
            {
                log.Info("Start training canceled or timed out");
            }
            catch (Exception ex)
            {
                log.Error(ex, "Training start failed");
                WorkoutFlashMessageFactory
                    .CreateError(I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage"))
                    .Show();
            }
            finally
            {
                // This runs on success, failure and cancellation alike. Clearing the source here
                // lets the in-progress guard allow a later start.
                ReleaseStartCancellationTokenSource();
                HideProgress();
            }

            if (!initialized)
            {
                return;
            }

            // Screen creation has its own catch, because the progress overlay is already gone at
            // this point and any error still needs the generic message.
            try
            {
                var trainingSettings = TrainingScreenSettings.CreateWorkout(workout, routeDetail, arData);

                var trainingScreen = UIScreen.CreateScreen<WorkoutTrainingScreen>();
                trainingScreen.Controller.Initialize(trainingSettings);
                ScreensController.Push(trainingScreen);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Training start failed to create and init screen");
                WorkoutFlashMessageFactory
                    .CreateError(I18n.Dashboard.Get("startTrainingFailedUnknownReasonErrorMessage"))
                    .Show();
            }
        }

        /// <summary>
        /// Skipped entirely when AppConfig.CheckSubscription is off. Any limited access type other
        /// than None throws an EnterWorkoutException, whose localized message the caller shows.
        /// </summary>
        private void CheckSubscriptionWithExit()
        {
            if (!AppConfig.CheckSubscription)
            {
                return;
            }

            var limitedAccessType = UserSubscriptionHelper.GetLimitedAccessType(user.Subscription);
            if (limitedAccessType != LimitedAccessType.None)
            {
                throw new EnterWorkoutException(
                    FailReason.SubscriptionCheckFailed,
                    $"Subscription limited access [{limitedAccessType}] is not valid for given action",
                    UserSubscriptionHelper.GetLimitedAccessMessage(limitedAccessType));
            }
        }

        /// <summary>
        /// Returns null for non-AR routes, and that null is passed on to the training settings. For
        /// AR routes, the file path is fetched first, and an empty path throws. The file is then
        /// loaded, with each progress stage mapped to a label. The token is checked after each
        /// await, so a cancel during a call that still returned normally also stops the start.
        /// </summary>
        private async Task<ARData> LoadArDataWithExit(CancellationToken token)
        {
            if (!routeDetail.RouteInfo.IsAr)
            {
                return null;
            }

            SetProgressLabel(I18n.Dashboard.Get("downloadingArDataProgressLabel"));
            var arDataFilePath = await arManager.GetARFileAsync(routeDetail.RouteInfo, token);
            token.ThrowIfCancellationRequested();
            if (string.IsNullOrEmpty(arDataFilePath))
            {
                throw new EnterWorkoutException(
                    FailReason.ArDataDownloadFailed,
                    $"Failed to download ar data for route {routeDetail.Id}",
                    I18n.Dashboard.Get("downloadArDataFailedExceptionMessage"));
            }

            var arData = await arManager.LoadARData(arDataFilePath, token, progress =>
            {
                switch (progress)
                {
                    case LoadARDataProgress.LoadingARFile:
                        SetProgressLabel(I18n.Dashboard.Get("loadingArDataProgressLabel"));
                        break;
                    case LoadARDataProgress.LoadingPanoramas:
                        SetProgressLabel(I18n.Dashboard.Get("downloadingPanoramaProgressLabel"));
                        break;
                    case LoadARDataProgress.LoadingModels:
                        SetProgressLabel(I18n.Dashboard.Get("downloadingModelsProgressLabel"));
                        break;
                }
            });
            token.ThrowIfCancellationRequested();
            return arData;
        }

        /// <summary>
        /// Prefers freshly fetched detail that passes the consistency check. Failing that, it falls
        /// back to cached detail that passes. If neither passes, it throws a different message
        /// depending on whether anything was cached at all.
        /// </summary>
        private async Task CheckRouteWithExit(int id, CancellationToken token)
        {
            SetProgressLabel(I18n.Dashboard.Get("downloadingRouteDataProgressLabel"));

            var freshRouteDetail = await routeManager.GetFreshRouteDetailAsync(id, token);
            token.ThrowIfCancellationRequested();

            if (RouteDetailData.CheckRouteConsistency(freshRouteDetail))
            {
                routeDetail = freshRouteDetail;
            }
            else if (RouteDetailData.CheckRouteConsistency(routeDetail))
            {
                // Use cached route detail as we have no option
            }
            else
            {
                if (routeDetail == null)
                {
                    throw new EnterWorkoutException(
                        FailReason.RouteCheckFailed,
                        $"Route {id} is not downloaded",
                        I18n.Dashboard.Get("routeDownloadFailedError"));
                }

                throw new EnterWorkoutException(
                    FailReason.RouteCheckFailed,
                    $"Route {id} does not pass validity check",
                    I18n.Dashboard.Get("routeWrongDataError"));
            }
        }
        #endregion

        #region Progress
        private void ShowProgress(Action cancelAction)
        {
            screen.ShowLoadingIndicator(null, cancelAction);
        }

        private void HideProgress()
        {
            screen.HideLoadingIndicator();
        }

        private void SetProgressLabel(string label)
        {
            screen.SetLoadingIndicatorMessage(label);
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Only messages for the workout-route context apply. routeDetail is cleared, so the next
        /// start must fetch the new route, with no cached copy to fall back on. A message without
        /// RouteInfo changes routeId but leaves the previously shown route on screen.
        /// </summary>
        public void Handle(RouteSelectedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            if (message == null || message.Context != RouteSelectionContext.WorkoutRoute)
            {
                return;
            }

            routeId = message.RouteId;
            routeDetail = null;

            var routeInfo = message.RouteInfo;
            if (routeInfo != null)
            {
                ShowRoute(routeInfo, true);
            }
        }

        /// <summary>
        /// Refreshes are ignored while a start runs, because the start owns routeDetail then.
        /// Messages for other routes are also ignored.
        /// </summary>
        public void Handle(RouteDetailRefreshedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }

            // Ignore if already trying to start
            if (startCancellationTokenSource != null)
            {
                return;
            }

            if (message == null)
            {
                return;
            }

            if (message.RouteId != routeId)
            {
                // Ignore messages from another route
                return;
            }

            // Hides the overlay that SetRecommendedRoute shows while waiting for uncached detail.
            HideProgress();

            // Null detail means the recommended route could not be loaded, so the screen falls
            // back to the default recommended route.
            if (message.RouteDetail == null)
            {
                routeId = WorkoutManager.GetDefaultRecommendedRouteId();
                routeDetail = null;
                ShowDefaultRecommendedRoute();
            }
            else
            {
                routeDetail = message.RouteDetail;
                ShowRoute(routeDetail.RouteInfo, false);
            }
        }
        #endregion
    }
}
