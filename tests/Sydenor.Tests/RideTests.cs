using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User.Settings;
using Xunit;

namespace Sydenor.Tests
{
    // A ride on the selected route (Yvonand - Payerne) as a new rider runs it from the dashboard's Start, with the
    // Bluetooth smart trainer sending power and cadence; the ride's activity uploaded to the server and listed in the
    // menu's Last activities (there, rides made here from samples, for an advanced user who may turn on the simulator).
    [Collection("app")]
    public class RideTests
    {
        /// <summary>
        /// The same route id as in RideMediaTests; uploads and ratings are checked against it.
        /// </summary>
        const int Yvonand = 78174;

        readonly AppFixture app;

        public RideTests(AppFixture app)
        {
            this.app = app;
            // xUnit builds a new instance for each test, so every test, and every RideMediaTests
            // built on this class, starts logged out.
            app.LogOut();
        }

        // A new advanced rider with a subscription (cycling rides need one), logged in, the simulator turned on in the
        // menu's ride settings.
        internal Server.User LogInAsANewRiderWithTheSimulator() => app.LogInAsANewRiderWithTheSimulator();

        /// <summary>
        /// A label absent from the screen gives "", because a failed match's group value is empty.
        /// </summary>
        internal static string Label(string screen, string path) => Regex.Match(screen, Regex.Escape(path) + ": Text \"([^\"]*)\"").Groups[1].Value;

        /// <summary>
        /// Invariant culture, so "12.5" parses whatever the machine's locale; an absent label
        /// throws FormatException.
        /// </summary>
        static double Number(string screen, string path) => double.Parse(Label(screen, path), System.Globalization.CultureInfo.InvariantCulture);

        internal const string Time = "TrainingTimeView/trainingTimeBackground/trainingTimeLabel";

        // Starts a ride from the dashboard and waits for the rider to move it off the start dialog.
        internal string StartTheRide(string mode, string dialogTitle)
        {
            app.Execute("click " + mode);
            app.Execute("click Start");
            string start = app.WaitFor("StartTrainingDialog", 20);
            Assert.Contains($"StartTrainingDialog/dialogTitleLabel: Text \"{dialogTitle}\"", start);
            // Contains(Time) is needed because an absent label reads "", which also differs from
            // "00:00:00".
            return app.WaitFor(s => !s.Contains("StartTrainingDialog") && s.Contains(Time) && Label(s, Time) != "00:00:00", 20);
        }

        // Ends the ride from the training menu, through the confirmation and the cool-down, back to the dashboard.
        internal void EndTheRide()
        {
            app.Execute("click menuButton");
            app.WaitFor("MenuScreenDesktop");
            app.Execute("click End ride");
            app.WaitFor("ConfirmationDialog");
            app.Execute("click RightButton");
            // Either the cool-down dialog opens or the training screen closes straight away;
            // Finish is clicked only in the first case.
            if (app.WaitFor(s => s.Contains("CoolDownDialog") || !s.Contains("TrainingScreenDesktop")).Contains("CoolDownDialog"))
                app.Execute("click Finish");
            Assert.DoesNotContain("TrainingScreenDesktop", app.WaitFor(s => !s.Contains("TrainingScreenDesktop")));
        }

        // A new rider with a subscription, the Bluetooth trainer ("Smart Trainer 4217") and the strap paired by Connect's
        // autoscan, pedalling 200 W at 85 rpm: a real ride, which the app saves as an activity.
        internal Server.User LogInAsANewRiderWithTheTrainer()
        {
            // Ten hex characters of a new GUID give each test its own user on the shared server
            // store.
            string name = "r" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            app.Server.Store.GiveSubscription(user.Id);
            app.LogInToTheDashboard(user.Email, "Secret123!");
            app.Execute("click Connect");
            // The closing quote is left off, so any status text starting with "Connected" matches.
            app.WaitFor("powerSourceView/ConnectionStatusLabel: Text \"Connected", 20);
            app.Execute("click CloseButton");
            // Set after Connect; 200 W is what the power label and the activity's "200 W" are
            // checked against.
            app.Execute("ble power 200");
            app.Execute("ble cadence 85");
            return user;
        }

        // Rides on past the 30 s an activity needs, ends the ride and waits for the activity detail.
        string RideToTheActivityDetail()
        {
            try
            {
                // The fixed-width zero-padded "HH:MM:SS" compares correctly as ordinal strings,
                // e.g. "00:00:32" > "00:00:29"; an absent label ("") compares lower and keeps the
                // wait going. 32 s leaves a margin over the 30 s.
                app.WaitFor(s => string.CompareOrdinal(Label(s, Time), "00:00:32") >= 0, 45);
                EndTheRide();
                return app.WaitFor("ActivityDetailScreenDesktop");
            }
            finally
            {
                app.Execute("ble power 0");
                app.Execute("ble cadence 0");
            }
        }

        const string Import = "ActivityDetailScreenDesktop/ActivityImportStateView/";

        /// <summary>
        /// Labels come in screen order, so a value is read as the label right after its caption.
        /// </summary>
        static List<string> Labels(string screen, string view) =>
            Regex.Matches(screen, Regex.Escape(view) + "/UILabel: Text \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();

        // The trainer gets the route's grade; the finished ride is saved and uploaded, and its detail shows the ride's
        // statistics, its time in the power zones and the upload done; the route is rated and made a favourite there.
        [Fact]
        public void ARideOnTheBluetoothTrainerEndsInItsUploadedActivityDetailWhereTheRouteIsRatedAndMadeAFavourite()
        {
            var user = LogInAsANewRiderWithTheTrainer();
            StartTheRide("Training", "Ready to ride?");
            // At least 5 s into the ride, with the speed label shown.
            string ride = app.WaitFor(s => s.Contains("speedLabel") && string.CompareOrdinal(Label(s, Time), "00:00:05") >= 0, 15);
            Assert.Equal("200", Label(ride, "CurrentValuesViewCycling/powerLabel"));
            Assert.InRange(Number(ride, "CurrentValuesViewCycling/speedLabel"), 10, 30); // km/h from that power on the route's first grade
            Assert.True(Number(ride, "MainRiderPin/distanceClimbBackground/distanceWrapper/valueLabel/UILabel") > 10);
            Assert.Equal("+1.4", Label(ride, "DetailAltitudeChartView/slopeDetailLabel"));
            // the simulation grade the app wrote to the trainer's control point, in 0.01 %
            string grade = Regex.Match(app.Execute("ble"), @"trainer grade ([0-9.]+) %").Groups[1].Value;
            // The range brackets the +1.4 grade shown on the altitude chart.
            Assert.InRange(double.Parse(grade, System.Globalization.CultureInfo.InvariantCulture), 1.35, 1.45);

            string detail = RideToTheActivityDetail();
            var info = Labels(detail, "ActivityInfoViewDesktop");
            Assert.Equal("200 W", info[info.IndexOf("Avg power") + 1]);
            Assert.Equal("85 rpm", info[info.IndexOf("Avg cadence") + 1]);
            // At least the 32 s waited for, and the wait gives up at 45 s.
            Assert.Matches("^00:00:3[2-9]$", info[info.IndexOf("Total time") + 1]);
            var zones = Labels(detail, "ActivityZonesViewDesktop");
            Assert.Equal("Power zones", Label(detail, "ActivityZonesViewDesktop/titleLabel"));
            Assert.Matches("^00:00:3[2-9]$", zones[zones.IndexOf("Z4") + 1]); // 200 W at the user's FTP, as the HUD's zone
            Assert.Equal("Uploaded", Label(app.WaitFor(Import + "stateLabel: Text \"Uploaded\"", 15), Import + "stateLabel"));
            var uploaded = Assert.Single(app.Server.Store.ActivitiesOf(user.Id));
            Assert.Equal(Yvonand, uploaded.RouteId);

            app.Execute("click RatingView/starImage#5"); // the fifth star
            app.Execute("click FavouriteButton");
            // Polls the server store rather than the screen, for up to 5 s.
            app.WaitFor(s => app.Server.Store.IsFavouriteRoute(user.Id, Yvonand), 5);
            Assert.Equal(5, app.Server.Store.RatingOf(user.Id, Yvonand));
            Assert.True(app.Server.Store.IsFavouriteRoute(user.Id, Yvonand));
            app.Execute("click CloseButton");
            app.WaitFor("DashboardScreenDesktop");
        }

        // An import the server fails shows the failure on the ride's activity detail; Upload again sends the ride again.
        [Fact]
        public void AnImportTheServerFailsShowsTheFailureOnTheActivityDetailAndUploadAgainSendsIt()
        {
            var user = LogInAsANewRiderWithTheTrainer();
            // Reset in finally so the shared store does not fail later imports; it must be off
            // before Upload again, or the resend fails too.
            app.Server.Store.ImportProcessesFail = true;
            try
            {
                StartTheRide("Training", "Ready to ride?");
                RideToTheActivityDetail();
                string failed = app.WaitFor(Import + "ActionButton/UILabel: Text \"Upload again\"", 20);
                Assert.Equal("Failed", Label(failed, Import + "stateLabel"));
                Assert.Empty(app.Server.Store.ActivitiesOf(user.Id));
            }
            finally
            {
                app.Server.Store.ImportProcessesFail = false;
            }
            app.Execute("click Upload again");
            Assert.Equal("Uploaded", Label(app.WaitFor(Import + "stateLabel: Text \"Uploaded\"", 15), Import + "stateLabel"));
            Assert.Equal(Yvonand, Assert.Single(app.Server.Store.ActivitiesOf(user.Id)).RouteId);
            app.Execute("click CloseButton");
            app.WaitFor("DashboardScreenDesktop");
        }

        // Pause keeps the ride time still; the menu opens the statistics and ends the ride; a ride shorter than 30 s is
        // not saved as an activity (so nothing is uploaded) and the app goes back to the dashboard after the cool-down.
        [Fact]
        public void PauseStopsTheRideTimeAndEndingTheRideFromTheMenuGoesThroughTheCoolDown()
        {
            var user = LogInAsANewRiderWithTheTrainer();
            StartTheRide("Training", "Ready to ride?");

            app.Execute("click pauseButton");
            string paused = app.WaitFor("TrainingPausedDialog");
            Assert.Contains("TrainingPausedDialog/dialogTitleLabel: Text \"Paused\"", paused);
            string pausedAt = Label(paused, Time);
            // A 3 s wait during which the paused time must not change.
            Assert.Equal(pausedAt, Label(app.WaitFor("never", 3f), Time));
            app.Execute("click Continue");
            // The time moving again shows that Continue resumed the ride.
            Assert.DoesNotContain("TrainingPausedDialog", app.WaitFor(s => Label(s, Time) != pausedAt, 5));

            app.Execute("click menuButton");
            app.WaitFor("MenuScreenDesktop");
            app.Execute("click Statistics");
            Assert.Contains("StatisticsView", app.WaitFor("StatisticsView"));
            app.Execute("click menuButton");
            app.WaitFor("MenuScreenDesktop");
            app.Execute("click End ride");
            Assert.Contains("EndTrainingConfirmationDialog/dialogTitleLabel: Text \"End the ride?\"", app.WaitFor("EndTrainingConfirmationDialog"));
            app.Execute("click End");
            Assert.Contains("CoolDownDialog/dialogTitleLabel: Text \"Cool down\"", app.WaitFor("CoolDownDialog"));
            app.Execute("click Finish");
            Assert.DoesNotContain("TrainingScreenDesktop", app.WaitFor(s => !s.Contains("TrainingScreenDesktop")));
            Assert.Empty(app.Server.Store.ActivitiesOf(user.Id));
            app.Execute("ble power 0");
            app.Execute("ble cadence 0");
        }

        // A time trial: the chosen virtual partners ride along as ghosts; the split ahead (the route's first, Yvonand Plage,
        // 155 m from the start) shows the past rides' times there, then the rider's place and gap once passed.
        [Fact]
        public void ATimeTrialRidesWithTheChosenVirtualPartnersAsGhostsAndShowsTheSplitResults()
        {
            LogInAsANewRiderWithTheTrainer();
            app.Execute("click Edit");
            app.WaitFor("zoe");
            app.Execute("click zoe");
            app.Execute("click anna.k");
            app.Execute("click CloseButton");
            app.WaitFor("2 virtual partners");

            string ride = StartTheRide("Time trial", "Start the time trial?");
            var nearby = Regex.Matches(ride, "NearbyRidersViewDesktop/RiderView/riderNameLabel: Text \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();
            Assert.Contains("zoe", nearby);
            Assert.Contains("anna.k", nearby);
            // anna.k's record: 205 W at 58 kg, as /workout/detail gives her past ride
            Assert.Contains("riderNameLabel: Text \"anna.k\"", ride);
            // 205 W / 58 kg = 3.53, shown as 3.5.
            Assert.Contains("RiderView/riderValueLabel: Text \"3.5\"", ride);

            const string Split = "SplitResultsView/titleView/";
            string ahead = app.WaitFor(Split + "titleLabel: Text \"Yvonand Plage\"");
            Assert.Matches("^[0-9]+ m$", Label(ahead, Split + "distanceLabel"));
            // The distance label goes empty once the split is passed; reaching it may take up to
            // 40 s.
            string passed = app.WaitFor(Split + "distanceLabel: Text \"\"", 40);
            var rows = Labels(passed, "SplitResultsView");
            // the fastest past rides (40:40 and 43:00 on the route) at 1 % of it, then the rider's place and gap
            Assert.Equal(new[] { "1", "bernard", "00:00:24", "2", "anna.k", "00:00:25" }, rows.Take(6));
            // Rows come in threes (place, name, time); the last row's place equals the row count,
            // so the rider is last.
            Assert.Equal((rows.Count / 3).ToString(), rows[^3]);
            // The rider's gap starts with "+", behind the leaders.
            Assert.Matches(@"^\+[0-9:]+$", rows[^1]);
            // Ends the ride so the app leaves the training screen before the next test.
            RideToTheActivityDetail();
        }

        // What a finished ride hands the activity manager (BaseTraining.SaveActivity): a ride saved, then imported. A
        // ride with the simulator is never saved (BaseTraining.CreateActivity), so this one is made here from samples.
        static ActivityData ARide(int userId, int seconds)
        {
            // 180 W every second and 8.5 m per second; e.g. 120 s gives 1020 m.
            var power = Enumerable.Repeat(180.0, seconds).ToList();
            return new ActivityData
            {
                UserId = userId, RouteId = Yvonand, Name = "Yvonand - Payerne", TrainingType = ActivityTrainingType.Route, ActivityType = ActivityType.Normal,
                StartTimeUtc = DateTime.UtcNow.AddMinutes(-5), TotalTime = seconds, Distance = seconds * 8.5, DeviceName = "Smart trainer",
                Laps = new List<ActivityLapData>(), Pauses = new List<ActivityPauseData>(), Splits = new List<ActivitySplitData>(),
                Timeseries = new Dictionary<SydenorAttribute, List<double>>
                {
                    [SydenorAttribute.Power] = power,
                    [SydenorAttribute.Distance] = Enumerable.Range(1, seconds).Select(s => s * 8.5).ToList(),
                },
                Statistic = new ActivityStatisticData { Sensors = new List<ActivityStatisticSensorData>() },
            };
        }

        /// <summary>
        /// The activity manager belongs to the running player, so it is called through
        /// app.OnPlayer.
        /// </summary>
        void SaveAndUpload(ActivityData ride) => app.OnPlayer(p =>
        {
            var activities = IoC.Get<IActivityManager>();
            activities.Save(ride);
            activities.StartImport(ride);
            return 0;
        });

        [Fact]
        public void AnUploadTheServerFailsIsListedInLastActivitiesAndSentAgainByUploadAgain()
        {
            var user = LogInAsANewRiderWithTheSimulator();
            app.Server.Store.ImportsFail = true;
            // The store counts requests across all tests, so the wait is for growth past this
            // count.
            int requests = app.Server.Store.ImportRequests;
            try
            {
                SaveAndUpload(ARide(user.Id, 120));
                app.WaitFor(s => app.Server.Store.ImportRequests > requests, 10);
                app.Execute("click menuButton");
                app.WaitFor("lastActivitiesButtonView");
                app.Execute("click lastActivitiesButtonView");
                string list = app.WaitFor("Yvonand - Payerne");
                Assert.Contains("ActivityView/UILabel: Text \"Yvonand - Payerne\"", list);
                Assert.Contains("Upload again", list);
                Assert.Empty(app.Server.Store.ActivitiesOf(user.Id));
            }
            finally
            {
                app.Server.Store.ImportsFail = false;
            }

            app.Server.Store.ExpireAccessTokens(); // the API refuses the token: the client refreshes it and sends the ride again
            app.Execute("click Upload again");
            Assert.Contains("ActivityView/UILabel: Text \"Uploaded\"", app.WaitFor("\"Uploaded\"", 15));
            var uploaded = Assert.Single(app.Server.Store.ActivitiesOf(user.Id));
            Assert.Equal(Yvonand, uploaded.RouteId);
            // The 120 s the ride was made with.
            Assert.Equal(120, uploaded.Duration);
            // Every power sample is 180, so the average is exactly 180.
            Assert.Equal(180, uploaded.Series[4].Average());
        }

        [Fact]
        public void DeleteInLastActivitiesDiscardsARideThatWasNotUploaded()
        {
            var user = LogInAsANewRiderWithTheSimulator();
            app.Server.Store.ImportsFail = true;
            try
            {
                SaveAndUpload(ARide(user.Id, 90));
                app.Execute("click menuButton");
                app.WaitFor("lastActivitiesButtonView");
                app.Execute("click lastActivitiesButtonView");
                // The upload must have failed before Delete is offered on the row.
                app.WaitFor("\"Failed\"");
                app.Execute("click Delete");
                Assert.Contains("All your activities are uploaded.", app.WaitFor("All your activities are uploaded."));
            }
            finally
            {
                app.Server.Store.ImportsFail = false;
            }
            app.WaitFor("never", 12f); // longer than the import queue's retry
            Assert.Empty(app.Server.Store.ActivitiesOf(user.Id));
        }

        // A ride whose upload the server failed, then the program quit: the program started again sends it after the log in.
        [Fact]
        public void ARideNotSentBeforeQuittingIsSentAtTheNextStart()
        {
            string name = "r" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            app.Server.Store.GiveSubscription(user.Id);
            // A data folder of this test's own, used by both runs so the unsent ride carries over.
            string dataDir = System.IO.Path.Combine(app.DataRoot, "ride-" + name);
            // The same log-in script serves both runs; it also picks the Cycling profile and the
            // road bike.
            string logIn = $"type Email {user.Email}\ntype Password Secret123!\nclick LOG IN\nwait 3\nclick Cycling\nwait 1\nclick Road bike\nwait 3\n";
            app.Server.Store.ImportsFail = true;
            try
            {
                // A 45 s ride is past the 30 s an activity needs.
                string ride = app.RunPlayer(dataDir, "ble power 200\nble cadence 85\n" + logIn + "click Connect\nwait 8\nclick CloseButton\nwait 1\nclick Start\nwait 45\n" +
                                                     "click menuButton\nwait 2\nclick End ride\nwait 2\nclick RightButton\nwait 2\nclick Finish\nwait 3\nscreen\nquit\n");
                Assert.Contains("ActivityDetailScreenDesktop", ride);
                // At least one upload was tried and failed before the quit.
                Assert.True(app.Server.Store.ImportRequests > 0);
            }
            finally
            {
                app.Server.Store.ImportsFail = false;
            }
            Assert.Empty(app.Server.Store.ActivitiesOf(user.Id));

            // The second run only logs in; its 12 s wait leaves time to resend the queued ride.
            app.RunPlayer(dataDir, logIn + "wait 12\nquit\n");
            var sent = Assert.Single(app.Server.Store.ActivitiesOf(user.Id));
            Assert.Equal(Yvonand, sent.RouteId);
            // About the 45 s ridden in the first run.
            Assert.InRange(sent.Duration, 30, 60);
        }

        // The rule the ride rests on: the rider's speed from the power on the route's grade, to the speed at which the
        // power equals the opposing forces' (air, rolling, gravity) power.
        [Fact]
        public void PowerGivesTheSpeedWhereItMeetsTheOpposingForcesAndAClimbSlowsTheRider()
        {
            var physics = new RiderPhysics(75, BikeType.Road);
            double SteadySpeed(double slope)
            {
                double speed = 0;
                // 6000 steps from standstill, so the speed has stopped changing.
                for (int i = 0; i < 6000; i++) speed = physics.CalculateSpeed(speed, 200, slope, 0, 0.1);
                return speed;
            }

            // A slope of 0.05 is a 5 % climb.
            double flat = SteadySpeed(0), climb = SteadySpeed(0.05);
            // Multiplying by 3.6 turns m/s into km/h.
            Assert.InRange(flat * 3.6, 30, 40);
            Assert.InRange(climb * 3.6, 10, 20);
            foreach (var (speed, slope) in new[] { (flat, 0.0), (climb, 0.05) })
                Assert.Equal(200 * physics.PowerTransmissionEfficiency(slope), physics.GetOpposingForce(speed, slope, 0).Total * speed, 0);
        }
    }
}
