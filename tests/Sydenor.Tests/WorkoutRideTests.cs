using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Sydenor.Tests
{
    // A workout ridden as a new rider with a subscription runs it: from the workout's detail, Start workout, on the
    // Bluetooth trainer stand-in ("Smart Trainer 4217") in ERG mode; the interval bar, effort, skip and pause; the
    // workout's activity detail; an FTP test and its new FTP.
    [Collection("app")]
    public class WorkoutRideTests
    {
        /// <summary>
        /// The HUD's object path, which the label lookups below are prefixed with.
        /// </summary>
        const string Hud = "Canvas/Screens/WorkoutTrainingScreen/";

        readonly AppFixture app;

        public WorkoutRideTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        // A new rider with a subscription, the trainer paired by Connect's autoscan, pedalling at 150 W.
        Server.User LogInWithTheTrainer()
        {
            string name = "w" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            app.Server.Store.GiveSubscription(user.Id);
            app.LogInToTheDashboard(user.Email, "Secret123!");
            app.Execute("click Connect");
            // Matched as a prefix, so the status text may carry more after "Connected".
            app.WaitFor(s => s.Contains("powerSourceView/ConnectionStatusLabel: Text \"Connected"));
            app.Execute("click CloseButton");
            app.WaitFor("DashboardScreenDesktop");
            // The rider pedals, so the ramp hands each target to the trainer at once instead of
            // holding the seed.
            app.Execute("ble power 150");
            app.Execute("ble cadence 85");
            return user;
        }

        // Workouts, the workout's card, Start workout; returns the HUD once the ride runs.
        string StartTheWorkout(string category, string workout, string targetFtp = null)
        {
            OpenTheWorkout(category, workout);
            if (targetFtp != null) app.Execute("type targetFtpInputField " + targetFtp);
            app.Execute("click Start workout");
            // The ride runs once the start dialog is gone and the time ridden (the second label on
            // that path) is past 00:00:00.
            return app.WaitFor(s => s.Contains("WorkoutTrainingScreen") && !s.Contains("StartTrainingDialog") && Label(s, "TimeValueView/UIView/UILabel", 1) is string time && time != "00:00:00", 30);
        }

        void OpenTheWorkout(string category, string workout)
        {
            app.Execute("click WorkoutButton");
            app.WaitFor("recommendedWorkoutsScrollView/Viewport/Content/WorkoutCardBig/foreground/titleLabel");
            app.Execute("click " + category);
            app.WaitFor("WorkoutCardSmall/foreground/titleLabel: Text \"" + workout + "\"");
            app.Execute("click " + workout);
            app.WaitFor("WorkoutDetailScreen/contentScrollView/Viewport/Content/titleLabel: Text \"" + workout + "\"");
            app.WaitFor("routeInfoView/routeNameLabel");
        }

        // Ends the ride as the rider does: the menu's End ride, then Exit workout on the paused dialog; returns the screen
        // after it (the workout's summary for a ride of 30 s or more).
        string ExitTheWorkout()
        {
            app.Execute("click menuButton");
            app.WaitFor("MenuScreenDesktop");
            app.Execute("click End ride");
            app.WaitFor("TrainingPausedDialog");
            app.Execute("click Exit workout");
            return app.WaitFor(s => !s.Contains("WorkoutTrainingScreen"), 15);
        }

        // The target power that the app wrote to the trainer's control point, as the trainer stand-in keeps it.
        int TrainerTarget()
        {
            var target = Regex.Match(app.Execute("ble"), "trainer target (-?\\d+) W");
            return target.Success ? int.Parse(target.Groups[1].Value) : -1;
        }

        int WaitForTarget(Func<int, bool> reached, float seconds = 10)
        {
            // Polls in 0.2 s steps of app time and returns the last target even if it was never
            // reached, so the assert shows the value the trainer got.
            for (float waited = 0; !reached(TrainerTarget()) && waited < seconds; waited += 0.2f) app.Execute("wait 0.2");
            return TrainerTarget();
        }

        static string Label(string screen, string path, int index = 0)
        {
            // Several labels share a path; index picks the nth in screen order. The path is
            // escaped so it matches literally.
            var matches = Regex.Matches(screen, Regex.Escape(path) + ": Text \"([^\"]*)\"");
            // null when the screen has fewer labels on that path.
            return matches.Count > index ? matches[index].Groups[1].Value : null;
        }

        [Fact]
        public void AnErgWorkoutSendsEachIntervalsTargetPowerToTheTrainerAndTheHudShowsTheIntervalTimeLeftTargetAndPower()
        {
            LogInWithTheTrainer();
            // Endurance Base 45: 5 min at 120 W, 35 min at 150 W, 5 min at 110 W, on Yvonand - Payerne
            string hud = StartTheWorkout("ENDURANCE", "Endurance Base 45");
            Assert.Equal(120, WaitForTarget(t => t == 120));
            hud = app.WaitFor(s => Label(s, Hud + "MainTrainingValuesView/MainValueView/valueLabel") == "120" && s.Contains("View Beta/targetValue"));
            Assert.Contains(Hud + "WorkoutIntervalProgressViewAnimator/View Alfa/targetValue: Text \"120 W\"", hud);
            Assert.Contains(Hud + "WorkoutIntervalProgressViewAnimator/View Beta/targetValue: Text \"150 W\"", hud); // the next interval
            // the interval's time left and the workout's, with the time ridden in the same screen, whenever it was read
            double ridden = TimeSpan.Parse(Label(hud, Hud + "TimeValuesView/TimeValueView/UIView/UILabel", 1)).TotalSeconds;
            // The interval's time shows as mm:ss, which TimeSpan.Parse would read as hh:mm; "0:"
            // in front makes "05:00" five minutes. Time left plus time ridden is the 300 s
            // interval, ±1 s for a read between ticks.
            Assert.InRange(TimeSpan.Parse("0:" + Label(hud, Hud + "WorkoutIntervalProgressViewAnimator/View Alfa/time")).TotalSeconds + ridden, 299, 301);
            Assert.Equal("TIME LEFT", Label(hud, Hud + "TimeValuesView/TimeValueView/UIView/UILabel", 2));
            // 45 min is 2700 s, ±1 s as above.
            Assert.InRange(TimeSpan.Parse(Label(hud, Hud + "TimeValuesView/TimeValueView/UIView/UILabel", 3)).TotalSeconds + ridden, 2699, 2701);
            Assert.Contains(Hud + "MainTrainingValuesView/MainValueView/unitLabel: Text \"W\"", hud);
            ExitTheWorkout();
        }

        [Fact]
        public void AHarderEasierResetSkipAndPauseChangeTheTrainersTargetAndResumeRampsItUp()
        {
            LogInWithTheTrainer();
            StartTheWorkout("ENDURANCE", "Endurance Base 45");
            WaitForTarget(t => t == 120);

            app.Execute("click Harder");
            // Harder raises 120 W by 10 % to 132 W.
            Assert.Equal(132, WaitForTarget(t => t != 120));
            Assert.Contains("View Alfa/targetValue: Text \"132 W\"", app.WaitFor("View Alfa/targetValue: Text \"132 W\"", 20));
            app.Execute("click Easier");
            app.Execute("click Easier");
            // Two Easier steps from 132 W end at 108 W, which is 120 × 0.9.
            Assert.Equal(108, WaitForTarget(t => t == 108));
            app.Execute("click Reset");
            Assert.Equal(120, WaitForTarget(t => t == 120));

            app.Execute("click Skip interval");
            Assert.Equal(150, WaitForTarget(t => t != 120));
            Assert.Contains("View Beta/targetValue: Text \"150 W\"", app.WaitFor("View Beta/targetValue: Text \"150 W\""));

            app.Execute("click Pause");
            Assert.Contains("TrainingPausedDialog/titleLabel: Text \"WORKOUT PAUSED\"", app.WaitFor("TrainingPausedDialog"));
            // While the workout is paused the trainer is held at 100 W.
            Assert.Equal(100, WaitForTarget(t => t == 100));
            // Resume: the countdown, then the interval's target again (ramped up if the power was gone at the resume)
            app.Execute("click Resume");
            // 15 s rather than 10 s, so the resume countdown fits before the 150 W target comes
            // back.
            Assert.Equal(150, WaitForTarget(t => t == 150, 15));
            Assert.DoesNotContain("TrainingPausedDialog", app.Screen());

            // the rider stops pedalling: the target drops to the 50 W seed, then ramps up over 10 s from the pedalling
            app.Execute("ble cadence 0");
            app.Execute("ble power 0");
            // With no power and no cadence the target falls to the 50 W seed within 3 s.
            Assert.Equal(50, WaitForTarget(t => t != 150, 3));
            app.Execute("ble cadence 85");
            app.Execute("ble power 150");
            int ramp = WaitForTarget(t => t > 50, 4);
            // Strictly between seed and target: the ramp is under way, not jumped to 150 W.
            Assert.InRange(ramp, 51, 149);
            // A second, higher reading shows the target still climbing rather than stuck at one
            // value.
            Assert.True(WaitForTarget(t => t > ramp, 4) > ramp);
            ExitTheWorkout();
        }

        // An FTP workout's target is the interval's percentage of the rider's FTP (200 W): Sweet Spot 3x10 starts at 55 %.
        [Fact]
        public void AnFtpWorkoutsTargetIsThePercentageOfTheRidersFtp()
        {
            LogInWithTheTrainer();
            StartTheWorkout("THRESHOLD", "Sweet Spot 3x10");
            // 55 % of the rider's 200 W FTP is 110 W.
            Assert.Equal(110, WaitForTarget(t => t == 110));
            string hud = app.WaitFor("View Alfa/targetValue: Text \"55 %\"");
            Assert.Contains(Hud + "WorkoutIntervalProgressViewAnimator/targetValueLabel: Text \"(110 W)\"", hud);
            ExitTheWorkout();
        }

        // The start refuses a slope workout, which this version does not ride.
        [Fact]
        public void ASlopeWorkoutDoesNotStart()
        {
            LogInWithTheTrainer();
            OpenTheWorkout("CLIMBING", "Alpine Climb Simulation");
            app.Execute("click Start workout");
            string screen = app.WaitFor("WorkoutFlashMessage/label");
            Assert.Contains("WorkoutFlashMessage/label: Text \"This type of workout is not supported.\"", screen);
            Assert.DoesNotContain("WorkoutTrainingScreen", screen);
        }

        sealed class TestClock : PeldaRia.Utils.Clocks.IClock
        {
            public TimeSpan Now { get; set; }
        }

        // The ramp that WorkoutTraining asks for each target (seed 50 W over 10 s): the seed while the rider's power is
        // gone, then from the seed to the target in 10 s, the target at once when the rider has power or it is under
        // the seed.
        [Fact]
        public void TheTargetRampsUpFromTheSeedOverTenSecondsAfterThePowerWasGone()
        {
            var clock = new TestClock();
            var ramp = new Sydenor.Backend.Training.Workout.WorkoutTargetPowerController(clock, 0, 50, 10);
            // The rider has power (180 W), so the 250 W target is given at once.
            Assert.Equal(250, ramp.SafeTargetPower(250, 180));
            // No power: the seed, 50 W.
            Assert.Equal(50, ramp.SafeTargetPower(250, 0));
            clock.Now = TimeSpan.FromSeconds(5);
            // Halfway through the 10 s ramp: 50 + (250 − 50) × 5 / 10 = 150 W.
            Assert.Equal(150, ramp.SafeTargetPower(250, 60));
            clock.Now = TimeSpan.FromSeconds(10);
            // At 10 s the ramp has reached the target.
            Assert.Equal(250, ramp.SafeTargetPower(250, 140));
            // A target under the 50 W seed is given as it is.
            Assert.Equal(40, ramp.SafeTargetPower(40, 0));
        }

        // The FTP test's result: the best 20 min average power of the ride (which the app takes 95 % of), none before
        // 20 min of samples.
        [Fact]
        public void TheFtpTestsPowerIsTheBestTwentyMinuteAverage()
        {
            var power = new Sydenor.Backend.Training.Sample.ActivityPowerBuffer();
            // 1499 samples in all, one short of 25 min at one sample per second, and 1199 at 260
            // W, one short of 20 min.
            foreach (double watts in Enumerable.Repeat(150.0, 300).Concat(Enumerable.Repeat(260.0, 1199))) power.Add(watts);
            Assert.True(double.IsNaN(power.GetPeakPower(TimeSpan.FromMinutes(25))));
            // The 1200th sample at 260 W fills a 20 min window whose average is exactly 260 W.
            power.Add(260);
            Assert.Equal(260, power.GetPeakPower(Sydenor.Backend.Workout.WorkoutManager.FtpTestMeasuredIntervalDuration), 6);
            // Ten minutes of lower power afterwards must not lower the best window already found.
            foreach (double watts in Enumerable.Repeat(100.0, 600)) power.Add(watts);
            Assert.Equal(260, power.GetPeakPower(Sydenor.Backend.Workout.WorkoutManager.FtpTestMeasuredIntervalDuration), 6);
        }

        // A workout's summary after Exit workout: its duration, average values and profile / effort; the rider's choice
        // then uploads the ride as a route ride's, or deletes it.
        string RideAndExit()
        {
            StartTheWorkout("ENDURANCE", "Endurance Base 45");
            // The time ridden is zero-padded hh:mm:ss, so an ordinal compare orders it like a
            // time; a missing label (null) sorts first and keeps the wait going. 35 s is past the
            // 30 s a ride needs for its summary.
            app.WaitFor(s => string.CompareOrdinal(Label(s, Hud + "TimeValuesView/TimeValueView/UIView/UILabel", 1), "00:00:35") >= 0, 45);
            ExitTheWorkout();
            return app.WaitFor("ActivityDetailScreen/contentScrollView/Viewport/Content/durationView/content", 15);
        }

        [Fact]
        public void TheWorkoutsSummaryShowsTheRideAndSaveUploadsIt()
        {
            var user = LogInWithTheTrainer();
            string summary = RideAndExit();
            const string Content = "Canvas/Screens/ActivityDetailScreen/contentScrollView/Viewport/Content/";
            Assert.Contains(Content + "titleLabel: Text \"WORKOUT SUMMARY\"", summary);
            // 35 to 39 s: at least the 35 s waited for, plus the time Exit took.
            Assert.Matches("^00:00:3\\d$", Label(summary, Content + "durationView/content"));
            Assert.Contains(Content + "powerView/content: Text \"120 W\"", summary);
            Assert.Contains(Content + "WorkoutEffortView/titleLabel: Text \"Profile / effort\"", summary);

            app.Execute("click Save and close");
            app.WaitFor(s => app.Server.Store.ActivitiesOf(user.Id).Count > 0, 20);
            var ride = Assert.Single(app.Server.Store.ActivitiesOf(user.Id));
            Assert.InRange(ride.Duration, 35, 45);
            Assert.Equal(120, ride.Series[4].Average(), 0);
        }

        [Fact]
        public void DiscardOnTheWorkoutsSummaryDeletesTheRide()
        {
            var user = LogInWithTheTrainer();
            RideAndExit();
            app.Execute("click Discard");
            Assert.Contains("DISCARD THE WORKOUT?", app.WaitFor("DISCARD THE WORKOUT?"));
            app.Execute("click Discard");
            app.WaitFor("DashboardScreenDesktop");
            // the ride kept on the device is gone too: nothing to send from the menu's Last activities, nor at the next log in
            app.Execute("click menuButton");
            app.WaitFor("lastActivitiesButtonView");
            app.Execute("click lastActivitiesButtonView");
            Assert.Contains("All your activities are uploaded.", app.WaitFor("All your activities are uploaded."));
            app.LogOut();
            app.LogInToTheDashboard(user.Email, "Secret123!");
            // Gives the new log in 5 s in which an upload of a ride kept on the device would reach
            // the server before the check below.
            app.WaitFor("never", 5);
            Assert.Empty(app.Server.Store.ActivitiesOf(user.Id));
        }

        // The FTP test with a 2 min warm-up at a target FTP of 240 W: the warm-up skipped, the 20 min measured interval
        // (which can't be skipped) held by the trainer at 240 / 0.95 W in real time, as the app's clock runs; then the
        // cool-down skipped, the summary's new FTP, Save and close, Update: the FTP on the server and in the profile.
        [Fact]
        public void AnFtpTestToItsEndGivesTheNewFtpThatUpdateSavesOnTheServer()
        {
            var user = LogInWithTheTrainer();
            StartTheWorkout("FTP TESTS", "FTP test (2 min warm-up)", "240");
            Assert.Equal(120, WaitForTarget(t => t == 120));
            app.Execute("click Skip interval");
            // The measured interval's target is 240 / 0.95 = 252.6 W, sent to the trainer as 252
            // W.
            Assert.Equal(252, WaitForTarget(t => t != 120));
            app.Execute("click Skip interval");
            // The measured interval can't be skipped, so the target stays at 252 W.
            Assert.Equal(252, WaitForTarget(t => t != 252, 2));
            // 1260 s is 21 min, covering the 20 min interval as it runs in real time.
            Assert.Equal(120, WaitForTarget(t => t == 120, 1260));
            app.Execute("click Skip interval");

            string summary = app.WaitFor("ActivityDetailScreen/contentScrollView/Viewport/Content/effortView/content", 20);
            Assert.Contains("Content/effortView/titleLabel: Text \"New FTP\"", summary);
            // 252 × 0.95 = 239.4, shown as 239 W.
            Assert.Contains("Content/effortView/content: Text \"239 W\"", summary); // 95 % of the best 20 min at 252 W
            app.Execute("click Save and close");
            Assert.Contains("BaseDialog/messageLabel: Text \"Set your FTP to 239 W?\"", app.WaitFor("UPDATE FTP"));
            app.Execute("click Update");
            app.WaitFor(s => (int)user.Profile["ftp"] == 239, 10);
            Assert.Equal(239, (int)user.Profile["ftp"]);
            app.WaitFor(s => app.Server.Store.ActivitiesOf(user.Id).Count > 0, 20); // Save uploaded the test's ride
            Assert.Single(app.Server.Store.ActivitiesOf(user.Id));

            app.WaitFor("DashboardScreenDesktop/UserView");
            app.Execute("click UserView");
            Assert.Contains("UserInfoViewDesktop/FtpInput: InputField \"239\"", app.WaitFor("FtpInput"));
            app.Execute("click CloseButton");
        }
    }
}
