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
    // A ride on the selected route (Yvonand - Payerne) as a new rider runs it from the dashboard's Start, with the app's
    // simulated trainer (the settings' Simulator, which an advanced user may turn on) sending power, cadence and heart
    // rate; the ride's activity uploaded to the server and listed in the menu's Last activities.
    [Collection("app")]
    public class RideTests
    {
        const int Yvonand = 78174;

        readonly AppFixture app;

        public RideTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        // A new advanced rider with a subscription (cycling rides need one), logged in, the simulator turned on in the
        // menu's ride settings.
        internal Server.User LogInAsANewRiderWithTheSimulator() => app.LogInAsANewRiderWithTheSimulator();

        static string Label(string screen, string path) => Regex.Match(screen, Regex.Escape(path) + ": Text \"([^\"]*)\"").Groups[1].Value;

        static double Number(string screen, string path) => double.Parse(Label(screen, path), System.Globalization.CultureInfo.InvariantCulture);

        const string Time = "TrainingTimeView/trainingTimeBackground/trainingTimeLabel";

        // Starts a ride from the dashboard and waits for the rider to move it off the start dialog.
        internal string StartTheRide(string mode, string dialogTitle)
        {
            app.Execute("click " + mode);
            app.Execute("click Start");
            string start = app.WaitFor("StartTrainingDialog", 20);
            Assert.Contains($"StartTrainingDialog/dialogTitleLabel: Text \"{dialogTitle}\"", start);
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
            if (app.WaitFor(s => s.Contains("CoolDownDialog") || !s.Contains("TrainingScreenDesktop")).Contains("CoolDownDialog"))
                app.Execute("click Finish");
            Assert.DoesNotContain("TrainingScreenDesktop", app.WaitFor(s => !s.Contains("TrainingScreenDesktop")));
        }

        [Fact]
        public void AFreeRideStartsWhenTheRiderMovesAndTheHudShowsTheRideOnTheRoute()
        {
            LogInAsANewRiderWithTheSimulator();
            StartTheRide("Training", "Ready to ride?");
            string ride = app.WaitFor(s => s.Contains("speedLabel") && string.CompareOrdinal(Label(s, Time), "00:00:05") >= 0, 15);

            double power = Number(ride, "CurrentValuesViewCycling/powerLabel");
            Assert.InRange(power, 100, 200); // the simulator's 150 W ± 30
            double speed = Number(ride, "CurrentValuesViewCycling/speedLabel");
            Assert.InRange(speed, 10, 25); // km/h from that power on the route's first grade
            Assert.True(Number(ride, "MainRiderPin/distanceClimbBackground/distanceWrapper/valueLabel/UILabel") > 10);
            Assert.Equal("+1.4", Label(ride, "DetailAltitudeChartView/slopeDetailLabel"));
            Assert.Contains("MainRiderPin 1/RiderNameView/NameLabel", ride);
            EndTheRide();
        }

        // Pause keeps the ride time still; the menu opens the statistics and ends the ride; a ride with the simulator is
        // not saved as an activity (so nothing is uploaded) and the app goes back to the dashboard after the cool-down.
        [Fact]
        public void PauseStopsTheRideTimeAndEndingTheRideFromTheMenuGoesThroughTheCoolDown()
        {
            var user = LogInAsANewRiderWithTheSimulator();
            StartTheRide("Training", "Ready to ride?");

            app.Execute("click pauseButton");
            string paused = app.WaitFor("TrainingPausedDialog");
            Assert.Contains("TrainingPausedDialog/dialogTitleLabel: Text \"Paused\"", paused);
            string pausedAt = Label(paused, Time);
            Assert.Equal(pausedAt, Label(app.WaitFor("never", 3f), Time));
            app.Execute("click Continue");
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
        }

        [Fact]
        public void ATimeTrialRidesWithTheChosenVirtualPartnersAsGhosts()
        {
            LogInAsANewRiderWithTheSimulator();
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
            Assert.Contains("RiderView/riderValueLabel: Text \"3.5\"", ride);
            EndTheRide();
        }

        // What a finished ride hands the activity manager (BaseTraining.SaveActivity): a ride saved, then imported. A
        // ride with the simulator is never saved (BaseTraining.CreateActivity), so this one is made here from samples.
        static ActivityData ARide(int userId, int seconds)
        {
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
            int requests = app.Server.Store.ImportRequests;
            try
            {
                SaveAndUpload(ARide(user.Id, 120));
                app.WaitFor(s => app.Server.Store.ImportRequests > requests, 10);
                app.Execute("click menuButton");
                app.WaitFor("lastActivitiesButtonView");
                app.Execute("click lastActivitiesButtonView");
                string list = app.WaitFor("Yvonand - Payerne");
                System.IO.File.WriteAllText("/tmp/wt15/d3.txt", list);
                Assert.Contains("ActivityView/UILabel: Text \"Yvonand - Payerne\"", list);
                Assert.Contains("Upload again", list);
                Assert.Empty(app.Server.Store.ActivitiesOf(user.Id));
            }
            finally
            {
                app.Server.Store.ImportsFail = false;
            }

            app.Execute("click Upload again");
            Assert.Contains("ActivityView/UILabel: Text \"Uploaded\"", app.WaitFor("\"Uploaded\"", 15));
            var uploaded = Assert.Single(app.Server.Store.ActivitiesOf(user.Id));
            Assert.Equal(Yvonand, uploaded.RouteId);
            Assert.Equal(120, uploaded.Duration);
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

        // An activity not sent before the app was left is sent when the rider's services start again (the next log in).
        [Fact]
        public void AnActivityNotSentBeforeLeavingIsSentAtTheNextStart()
        {
            var user = LogInAsANewRiderWithTheSimulator();
            app.Server.Store.ImportsFail = true;
            try
            {
                int requests = app.Server.Store.ImportRequests;
                SaveAndUpload(ARide(user.Id, 60));
                app.WaitFor(s => app.Server.Store.ImportRequests > requests, 10);
                app.LogOut();
            }
            finally
            {
                app.Server.Store.ImportsFail = false;
            }
            Assert.Empty(app.Server.Store.ActivitiesOf(user.Id));

            app.LogInToTheDashboard(user.Email, "Secret123!");
            app.WaitFor(s => app.Server.Store.ActivitiesOf(user.Id).Count > 0, 20);
            Assert.Equal(60, Assert.Single(app.Server.Store.ActivitiesOf(user.Id)).Duration);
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
                for (int i = 0; i < 6000; i++) speed = physics.CalculateSpeed(speed, 200, slope, 0, 0.1);
                return speed;
            }

            double flat = SteadySpeed(0), climb = SteadySpeed(0.05);
            Assert.InRange(flat * 3.6, 30, 40);
            Assert.InRange(climb * 3.6, 10, 20);
            foreach (var (speed, slope) in new[] { (flat, 0.0), (climb, 0.05) })
                Assert.Equal(200 * physics.PowerTransmissionEfficiency(slope), physics.GetOpposingForce(speed, slope, 0).Total * speed, 0);
        }
    }
}
