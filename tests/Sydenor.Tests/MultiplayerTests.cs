using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using System.Threading;
using MPCommon;
using MPCommon.Messages;
using Xunit;

namespace Sydenor.Tests
{
    // Rides with other riders on the multiplayer server stand-in. The rider whose screen is asserted rides in the shared
    // app (a new advanced rider with a subscription and the app's simulated trainer, or, in a race, the Bluetooth
    // trainer); the other riders are clients of the project's own MPCommon.Client that the test drives in the same
    // room, as other apps would.
    [Collection("app")]
    public class MultiplayerTests
    {
        /// <summary>
        /// Ids in the test server's store: Yvonand and PayerneSprint are routes, Sprint and
        /// SocialRide are events.
        /// </summary>
        const int Yvonand = 78174, Sprint = 505, SocialRide = 504, PayerneSprint = 78175;

        readonly AppFixture app;
        readonly RideTests ride;

        public MultiplayerTests(AppFixture app)
        {
            this.app = app;
            ride = new RideTests(app); // logs out
        }

        // The other rider: its info, and its runtime data at the distance its device gives.
        sealed class OtherRider : IOnlineRaceClientWorker, IDisposable
        {
            readonly Client client;
            readonly Timer poll;
            public readonly RiderInfo Info;
            /// <summary>
            /// Written by the test and read in the client's callbacks on the poll timer's thread,
            /// hence volatile.
            /// </summary>
            public volatile float Distance;
            /// <summary>Speed (m/s) from the race's start on, added to the distance.</summary>
            public volatile float Speed;
            /// <summary>In a race: the start, from which its time runs, and its status and finish time.</summary>
            public DateTime RaceStartUtc = DateTime.MaxValue;
            /// <summary>
            /// Written after FinishTime in the tests. A callback that reads Finished through this
            /// volatile field therefore also sees that finish time.
            /// </summary>
            public volatile RiderStatus Status = RiderStatus.Running;
            public uint FinishTime;
            /// <summary>In a race: a finish result to send once, as a racing app does (the short route's one split).</summary>
            public SplitResult Finish;
            /// <summary>
            /// Filled on the timer's thread and read by the test; both take its lock.
            /// </summary>
            public readonly List<int> SeenRiders = new List<int>();

            public OtherRider(Server.User user, RoomId room, string endPoint)
            {
                RoomId = room;
                Info = new RiderInfo { Id = user.Id, Username = user.Username, Firstname = "Other", Lastname = "Rider", Weight = 70, Ftp = 200, AvatarUrl = "", CountryCode = "ch", Team = "" };
                client = new Client("test", this);
                client.Start(endPoint);
                // Polls every 50 ms from the start. The lock keeps two timer callbacks, or a
                // callback and Stop, from using the client at once.
                poll = new Timer(_ => { lock (client) client.Poll(); }, null, 0, 50);
            }

            public RoomId RoomId { get; }
            public ClientState State => client.State;
            public void FillRidersInfo(RidersInfoMessage msg) => msg.Riders.Add(Info);
            /// <summary>
            /// Before RaceStartUtc the elapsed time is clamped to 0, so the rider stays at
            /// Distance. For example, Distance 150 and Speed 8, ten seconds after the start, give
            /// 150 + 80 = 230 m. Time is FinishTime once finished, otherwise the milliseconds since
            /// the start.
            /// </summary>
            public void FillRidersRuntimeData(RidersRuntimeDataMessage msg) =>
                msg.RidersData.Add(new RiderRuntimeData { Id = Info.Id, Distance = Distance + Speed * (float)Math.Max(0, (DateTime.UtcNow - RaceStartUtc).TotalSeconds), Speed = Speed, Power = 180, Cadence = 85, Status = Status,
                    Time = Status == RiderStatus.Finished ? FinishTime : (uint)Math.Max(0, (DateTime.UtcNow - RaceStartUtc).TotalMilliseconds) });
            public void UpdateRidersInfo(RidersInfoMessage msg) { lock (SeenRiders) SeenRiders.AddRange(msg.Riders.Select(r => r.Id)); }
            public void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg) { }
            public void FillSplitResults(SplitResultsMessage msg)
            {
                // Exchange takes the result and clears it in one step, so it is sent only once
                // however often the client asks. With none set, nothing is added.
                if (!(Interlocked.Exchange(ref Finish, null) is SplitResult finish)) return;
                msg.Index = 0;
                msg.AddResult(finish);
            }
            public short RequestSplitResults() => -1;
            public void UpdateSplitResults(SplitResultsMessage msg, RidersInfoRequestMessage infoRequestMsg) { }

            public void Dispose()
            {
                poll.Dispose();
                // Timer.Dispose does not wait for a callback under way; the lock makes Stop wait
                // for a running Poll.
                lock (client) client.Stop();
            }
        }

        OtherRider JoinTheRoom(RoomId room, float distance)
        {
            var other = app.Server.Store.AddUser("o" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@sydenor.test", "Secret123!",
                "other" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // The count before joining lets the wait below see this rider arrive: up to 50 × 100
            // ms = 5 s.
            int before = app.Server.Multiplayer.RidersIn((byte)room.Kind, room.Id);
            var rider = new OtherRider(other, room, app.Server.Multiplayer.Address) { Distance = distance };
            for (int i = 0; i < 50 && app.Server.Multiplayer.RidersIn((byte)room.Kind, room.Id) == before; i++) Thread.Sleep(100);
            return rider;
        }

        // Closes the ride's screen as its end does, so that the app leaves the room; waits until the room is empty.
        void LeaveTheRide(RideKind kind = RideKind.Route, int id = Yvonand)
        {
            app.OnPlayer(p =>
            {
                // With no training screen there is nothing to close. The half second of frames
                // lets the app leave the room.
                UnityEngine.Object.FindObjectOfType<Sydenor.UI.Training.TrainingScreenController>()?.ForceClose();
                p.Run(0.5f);
                return 0;
            });
            for (int i = 0; i < 50 && app.Server.Multiplayer.RidersIn((byte)kind, id) > 0; i++) Thread.Sleep(100);
            Assert.Equal(0, app.Server.Multiplayer.RidersIn((byte)kind, id));
        }

        // Moves an event to start at the given time, with the given fields (a short route, another leader) and users
        // registered; Dispose puts it back as it was.
        sealed class MovedEvent : IDisposable
        {
            readonly Server.Store store;
            readonly Server.ServerEvent e;
            readonly DateTime start;
            readonly List<int> registered;
            readonly Dictionary<string, JsonNode> fields = new Dictionary<string, JsonNode>();

            public MovedEvent(Server.Store store, int id, DateTime startUtc, int[] users, params (string Key, JsonNode Value)[] changes)
            {
                this.store = store;
                lock (store)
                {
                    e = store.FindEvent(id);
                    (start, registered) = (e.StartUtc, e.Registered.ToList());
                    foreach (var (key, value) in changes)
                    {
                        // The old value is cloned because a JsonNode can belong to one parent
                        // only; the clone is free to be put back in Dispose.
                        fields[key] = e.Data[key]?.DeepClone();
                        e.Data[key] = value;
                    }
                    e.Registered.AddRange(users);
                    e.StartUtc = startUtc;
                }
            }

            public DateTime StartUtc => e.StartUtc;

            public void Dispose()
            {
                lock (store)
                {
                    // Restored under the same lock as the change, so the server never sees half an
                    // event.
                    foreach (var kv in fields) e.Data[kv.Key] = kv.Value;
                    e.Registered = registered;
                    e.StartUtc = start;
                }
            }
        }

        // Stops pedalling, lets the other riders go and leaves the ride, whatever the test left.
        void EndTheRideOfTheEvent(int id, params OtherRider[] others)
        {
            // The trainer stops before the ride is left, so the next test does not start
            // pedalling.
            app.Execute("ble power 0");
            app.Execute("ble cadence 0");
            foreach (var other in others) other.Dispose();
            LeaveTheRide(RideKind.OnlineRace, id);
        }

        // From the dashboard's Events tab, the event's detail, then its button (enter or watch).
        void OpenTheEvent(string name, string button)
        {
            app.Execute("click Events");
            // The event list may take up to 20 s to show the event.
            app.WaitFor(name, 20);
            app.Execute("click " + name);
            app.Execute("click " + button);
        }

        static int Meters(string screen, string name) =>
            int.Parse(Regex.Match(screen, $"riderNameLabel: Text \"{name}\".*\n.*riderDistanceDifferenceLabel: Text \"(-?\\d+)\"").Groups[1].Value);

        // Whether the ride's clock on the training screen has reached the time: a clock is waited for up to a time, not
        // at one second of it, which a slow frame can pass over.
        static bool Ridden(string screen, string time) => string.CompareOrdinal(RideTests.Label(screen, RideTests.Time), time) >= 0;

        // Whether the server has confirmed the rider's finish in the race under way (its data came back as finished).
        static bool FinishConfirmed() =>
            ((Sydenor.Backend.Network.NetworkControllerRaceRide)typeof(Sydenor.UI.Training.TrainingScreenController)
                .GetField("networkController", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(UnityEngine.Object.FindObjectOfType<Sydenor.UI.Training.TrainingScreenController>())).IsFinishStatusConfirmed;

        // The other rider, 300 m ahead on Yvonand - Payerne, is counted on the dashboard, shown among the riders near
        // the main rider at the distance its device gives, and listed in the menu's Find rider; the other rider's
        // client gets the main rider.
        [Fact]
        public void TwoRidersOnTheSameRouteSeeEachOther()
        {
            // The other rider joins before the login, so the dashboard's count already includes
            // it.
            using var other = JoinTheRoom(new RoomId(RideKind.Route, Yvonand), 300f);
            app.LogInAsANewRiderWithTheSimulator();
            Assert.Contains("liveRacersLabel/UILabel: Text \"1 live riders\"", app.WaitFor("1 live riders")); // the other rider in the room

            app.Execute("click Training");
            app.Execute("click Start");
            // The gap shows up to 300 m only once the other rider's data has arrived. The range
            // below allows the main rider to have ridden up to 50 m.
            string ride = app.WaitFor(s => s.Contains($"RiderView/riderNameLabel: Text \"{other.Info.Username}\"") && Meters(s, other.Info.Username) < -200, 30);
            Assert.InRange(Meters(ride, other.Info.Username), -300, -250); // ahead of the main rider, who is just starting
            app.Execute("click menuButton");
            app.WaitFor("MenuScreenDesktop");
            app.Execute("click FindRider");
            // Only the list line that holds the name is checked, not a label elsewhere on the
            // screen.
            Assert.Contains(other.Info.Username, app.WaitFor(s => s.Contains("RidersListView") && s.Contains(other.Info.Username)).Split('\n').First(l => l.Contains("RidersListView") && l.Contains(other.Info.Username)));
            // The other client has received the main rider, so the traffic ran both ways.
            lock (other.SeenRiders) Assert.NotEmpty(other.SeenRiders);
            other.Dispose();
            LeaveTheRide();
        }

        // The multiplayer server not answering: the ride tells that it cannot connect and stays, to be ridden alone.
        [Fact]
        public void WithTheServerNotReachableTheRideGoesOnAlone()
        {
            app.LogInAsANewRiderWithTheSimulator();
            // Stopped only after the login, so only the ride's connection meets the stopped
            // server.
            app.Server.Multiplayer.Stop();
            try
            {
                app.Execute("click Training");
                app.Execute("click Start");
                Assert.Contains("Cannot connect to the multiplayer server.", app.WaitFor("Cannot connect to the multiplayer server.", 30));
                // the training screen stays, ready to ride without the others
                Assert.Contains("StartTrainingDialog/MainButton/UILabel: Text \"Start\"", app.WaitFor("never", 3f));
            }
            finally
            {
                LeaveTheRide();
                // Restarted even on failure, since the later tests need the server.
                app.Server.Multiplayer.Restart();
            }
        }

        // A server that needs a newer protocol than the app's refuses it with the old-client reason.
        [Fact]
        public void AServerOfANewerProtocolRefusesTheApp()
        {
            app.LogInAsANewRiderWithTheSimulator();
            // One protocol version above the client's, the smallest refusal.
            app.Server.Multiplayer.RequiredProtocolVersion = Client.ProtocolVersion + 1;
            try
            {
                app.Execute("click Training");
                app.Execute("click Start");
                Assert.Contains("This version of the app is too old for multiplayer. Please update it.",
                    app.WaitFor("This version of the app is too old for multiplayer.", 20));
            }
            finally
            {
                LeaveTheRide();
                // Set back even on failure, or every later ride would be refused.
                app.Server.Multiplayer.RequiredProtocolVersion = Client.ProtocolVersion;
            }
        }

        // Watching the route from the dashboard's virtual partners tile: with nobody riding, the "no rider" dialog;
        // with a rider on the route, the spectator screen follows that rider at the distance its device gives.
        [Fact]
        public void WatchingARouteFollowsItsRider()
        {
            app.LogInAsANewUser();
            app.Execute("click VirtualPartnersViewCycling/WatchButton");
            string nobody = app.WaitFor("There are no riders to watch.", 30);
            Assert.Contains("There are no riders to watch.", nobody);

            // The rider joins while the no-rider dialog is open; the spectator screen must pick it
            // up without another click.
            using var other = JoinTheRoom(new RoomId(RideKind.Route, Yvonand), 500f);
            string watched = app.WaitFor(s => !s.Contains("SpectatorNoRiderDialog") && s.Contains(other.Info.Username) && s.Contains("valueLabel/UILabel: Text \"500\""), 20);
            Assert.Contains($"SpectatorFollowedRiderInfoView/nameLabel: Text \"{other.Info.Username}\"", watched);
            Assert.Contains("MainRiderPin/distanceClimbBackground/distanceWrapper/valueLabel/UILabel: Text \"500\"", watched);
            app.Execute("click SpectatorScreenDesktop/CloseButton");
            Assert.DoesNotContain("SpectatorScreenDesktop", app.WaitFor(s => !s.Contains("SpectatorScreenDesktop")));
            Assert.DoesNotContain("SpectatorNoRiderDialog", watched);
        }

        // The free Friday Sprint, moved to start in half a minute on the short Payerne Sprint route: the registered rider
        // enters it from the Events tab, warms up, gets the countdown at the server's start time, races on the Bluetooth
        // trainer beside the other rider, then, after the results that the race gives, ends the race.
        void RaceTheSprint(Action<Server.User, OtherRider> finish)
        {
            var user = ride.LogInAsANewRiderWithTheTrainer();
            // The event starts 30 s from now with this user registered. The using puts it back
            // whatever the race does.
            using var race = new MovedEvent(app.Server.Store, Sprint, DateTime.UtcNow.AddSeconds(30), new[] { user.Id }, ("routeid", PayerneSprint));
            using var other = JoinTheRoom(new RoomId(RideKind.OnlineRace, Sprint), 0f);
            // The other rider's distance runs from the server's start time, as the app's does.
            other.RaceStartUtc = race.StartUtc;
            try
            {
                OpenTheEvent("Free Friday Sprint", "ActionButton");
                // The countdown shows "00:00:" while less than a minute is left.
                string warmUp = app.WaitFor(s => s.Contains("WarmUpDialog") && s.Contains("EventStartCountdownDialog/countdownLabel: Text \"00:00:"), 30);
                Assert.DoesNotContain("WarmUpDialog/MainButton", warmUp); // no skipping the warm-up of an event
                string countdown = app.WaitFor(s => Regex.IsMatch(s, "TrainingScreenDesktop/countdownLabel: Text \"[1-5]\""), 40);
                Assert.DoesNotContain("WarmUpDialog", countdown);
                Assert.DoesNotContain("EventStartCountdownDialog", countdown);
                // the race starts at the server's start time: its clock runs from there
                app.WaitFor(s => Ridden(s, "00:00:03"), 20);
                // The screen and the time since the start are taken in one player step, so the two
                // agree.
                var (racing, sinceStart) = app.OnPlayer(p => (p.Screen(), (DateTime.UtcNow - race.StartUtc).TotalSeconds));
                // Wall-clock time since the server's start minus the shown ride clock; e.g. 4.2 s
                // against "00:00:03" gives 1.2, inside -1 to 3.
                Assert.InRange(sinceStart - TimeSpan.Parse(RideTests.Label(racing, RideTests.Time)).TotalSeconds, -1, 3);
                Assert.Contains($"NearbyRidersViewDesktop/RiderView/riderNameLabel: Text \"{other.Info.Username}\"", racing);
                finish(user, other);
                // the cool-down's end: before the server has confirmed the finish, the race's end waits for it, then
                // shows "Race finished"; once confirmed, the ride closes at once. Which one the app takes is read in
                // the same step as the click, since the confirmation comes in the rider's next data, a second or so on.
                bool confirmed = app.OnPlayer(p =>
                {
                    bool finishConfirmed = FinishConfirmed();
                    p.Execute("click CoolDownDialog/MainButton");
                    return finishConfirmed;
                });
                if (!confirmed)
                {
                    Assert.Contains("EndRaceDialog/dialogTitleLabel: Text \"Race finished\"", app.WaitFor("EndRaceDialog"));
                    app.Execute("click End race");
                }
                Assert.Contains("ActivityDetailScreenDesktop", app.WaitFor("ActivityDetailScreenDesktop", 20));
                app.Execute("click CloseButton");
                app.WaitFor("DashboardScreenDesktop");
            }
            finally
            {
                // Runs even when the race fails, so the app leaves the room and the other rider
                // stops.
                EndTheRideOfTheEvent(Sprint, other);
            }
        }

        /// <summary>
        /// The results appear while the cool-down dialog is open, within 120 s.
        /// </summary>
        string Results(Func<string, bool> shown) => app.WaitFor(s => s.Contains("ResultsDialog/myResultView") && s.Contains("CoolDownDialog") && shown(s), 120);

        // The results dialog's places with their riders' names.
        static string[] Places(string screen) => Regex.Matches(screen, "ResultsDialog/UIRect/ResultView/positionLabel: Text \"(\\d)\\.\".*\n.*userNameLabel: Text \"([^\"]*)\"")
            .Select(m => m.Groups[1].Value + ". " + m.Groups[2].Value).ToArray();

        // The other rider finishes in 30 s; the rider crosses the line later and gets both places.
        [Fact]
        public void AnOnlineRaceGoesFromTheWarmUpThroughTheCountdownToTheResultsWithBothRidersPlaces() => RaceTheSprint((user, other) =>
        {
            // The finish time is set before Status, which is written last (see Status).
            other.Distance = 400f;
            other.FinishTime = 30000;
            other.Status = RiderStatus.Finished;
            string results = Results(s => true);
            // The other rider, finished at 30 s, comes first; the app's rider is second.
            Assert.Equal(new[] { "1. " + other.Info.Username, "2. " + user.Username }, Places(results));
            Assert.Contains("ResultsDialog/UIRect/ResultView/userTimeLabel: Text \"30.0\"", results);
            Assert.Matches("ResultsDialog/ResultView/positionLabel: Text \"2.\"", results);
        });

        // The rider wins; the other rider's finish then comes in the finish's results that the server hands on, the
        // rider's own result among them: the results keep both names and places.
        [Fact]
        public void TheWinnersResultsKeepBothNamesWhenTheOtherRidersFinishArrives() => RaceTheSprint((user, other) =>
        {
            // Before the other rider's finish arrives, the rider alone holds a place.
            Assert.Equal(new[] { "1. " + user.Username }, Places(Results(s => true)));
            // Picked up once by FillSplitResults on the next poll; 300000 ms finishes well behind
            // the winner.
            other.Finish = new SplitResult { RiderId = other.Info.Id, Time = 300000 };
            // Waits for the second place, since the first results are already shown.
            Assert.Equal(new[] { "1. " + user.Username, "2. " + other.Info.Username }, Places(Results(s => Places(s).Length == 2)));
        });

        // Watching the Sprint under way from its detail in the Events tab: the spectator screen follows the rider there;
        // Follow the leader switches it to the rider ahead (not to the one who has finished); the menu's splits show
        // the finish with the finished rider first.
        [Fact]
        public void WatchingARaceFollowsARiderSwitchesToTheLeaderAndShowsTheSplits()
        {
            // The race has been under way for 60 s, with nobody registered, so the app can only
            // watch.
            using var race = new MovedEvent(app.Server.Store, Sprint, DateTime.UtcNow.AddSeconds(-60), new int[0], ("routeid", PayerneSprint));
            var room = new RoomId(RideKind.OnlineRace, Sprint);
            using var behind = JoinTheRoom(room, 100f);
            behind.RaceStartUtc = race.StartUtc;
            try
            {
                app.LogInAsANewUser();
                OpenTheEvent("Free Friday Sprint", "WatchButton");
                string followed = $"SpectatorFollowedRiderInfoView/nameLabel: Text \"{behind.Info.Username}\"";
                Assert.Contains(followed, app.WaitFor(followed, 30));

                // The leader at 250 m is ahead of the rider at 100 m. The finished rider at 400 m
                // is further still, but follow-the-leader must not choose it.
                using var leader = JoinTheRoom(room, 250f);
                using var finished = JoinTheRoom(room, 400f);
                leader.RaceStartUtc = finished.RaceStartUtc = race.StartUtc;
                finished.FinishTime = 45000;
                // Status is written last, after FinishTime (see Status); 45000 ms shows as
                // "00:00:45.0" in the splits.
                finished.Status = RiderStatus.Finished;
                app.WaitFor(s => s.Contains(leader.Info.Username) && s.Contains(finished.Info.Username), 20);
                app.Execute("click menuButton");
                app.WaitFor("SpectatorMenuScreen");
                app.Execute("click Riders");
                app.Execute("click FollowLeaderSwitch");
                followed = $"SpectatorFollowedRiderInfoView/nameLabel: Text \"{leader.Info.Username}\"";
                Assert.Contains(followed, app.WaitFor(followed, 10));

                app.Execute("click menuButton");
                app.WaitFor("SpectatorMenuScreen");
                app.Execute("click Splits");
                string splits = app.WaitFor("SplitResultsListViewItem", 10);
                Assert.Contains("SplitsResultsView/SplitSelectionDropdown/UILabel: Text \"Finish\"", splits);
                // "#0" is the first item of the splits list.
                var first = "SplitResultsListViewItem#0/layoutRect/";
                Assert.Contains(first + "rankLabel: Text \"1.\"", splits);
                Assert.Contains(first + $"nameLabel: Text \"{finished.Info.Username}\"", splits);
                Assert.Contains(first + "timeGapLabel: Text \"00:00:45.0\"", splits);
            }
            finally
            {
                // The spectator screen is closed even after a failure, so the shared app returns
                // to the dashboard.
                app.OnPlayer(p =>
                {
                    UnityEngine.Object.FindObjectOfType<Sydenor.UI.Spectator.SpectatorScreenController>()?.Close();
                    p.Run(0.5f);
                    return 0;
                });
            }
        }

        // The Sunday Social Ride in magnet mode, moved to start soon and led by the other rider, who rides ahead: the
        // member on the Bluetooth trainer warms up, gets the countdown, then rides with the gap to the leader and the
        // force reduction that MagnetRealityCalculator computes for it; the leader leaving shows the dialog that the
        // leader has disconnected.
        [Fact]
        public void AGroupRideInMagnetModeKeepsTheMemberWithTheLeaderAndTellsWhenTheLeaderLeaves()
        {
            var member = ride.LogInAsANewRiderWithTheTrainer();
            // The leader needs its id before the event can be moved to name it. It is not in a
            // using because it is disposed in the test and again at the end.
            var leader = JoinTheRoom(new RoomId(RideKind.OnlineRace, SocialRide), 150f);
            // the calculator's own force spline
            using var groupRide = new MovedEvent(app.Server.Store, SocialRide, DateTime.UtcNow.AddSeconds(25), new[] { member.Id, leader.Info.Id },
                ("leader_id", leader.Info.Id), ("magnetspline", new JsonArray()));
            leader.RaceStartUtc = groupRide.StartUtc;
            // At 8 m/s from the start on, the leader pulls away: 150 m plus 80 m for every ten
            // seconds.
            leader.Speed = 8f;
            try
            {
                OpenTheEvent("Sunday Social Ride", "ActionButton");
                Assert.Contains("WarmUpDialog", app.WaitFor(s => s.Contains("WarmUpDialog") && s.Contains("Text \"The group ride starts in\""), 30));
                app.WaitFor(s => Ridden(s, "00:00:05"), 60);

                var behind = new Regex("DetailMagnetView/UILabel: Text \"(\\d+)s behind\"\n.*DetailMagnetView/UILabel: Text \"(\\d+) %\"");
                // Waits until the gap is at least 3 s, so the force reduction below is clearly
                // under 1.
                app.WaitFor(s => behind.IsMatch(s) && int.Parse(behind.Match(s).Groups[1].Value) >= 3, 30);
                // The screen and the gap are read in the same step, so the percentage shown
                // belongs to that gap.
                var (shown, gap) = app.OnPlayer(p => (p.Screen(),
                    Caliburn.Micro.IoC.Get<Sydenor.Backend.Training.TrainingManager>().GetTraining<Sydenor.Backend.Training.GroupRideTraining>().RideReality.TimeGap));
                double force = Sydenor.Backend.Training.GroupRide.MagnetRealityCalculator.GetDefaultFrcSpline().Y(gap);
                Assert.True(force < 1); // behind the leader the member pedals against less force
                // The shown reduction is 100 minus the truncated percentage; e.g. force 0.835
                // gives 100 − 83 = 17 %.
                Assert.Equal(100 - (int)(100 * force), int.Parse(behind.Match(shown).Groups[2].Value));

                // Stopping the leader's client is how the leader leaves.
                leader.Dispose();
                string left = app.WaitFor("GroupRideLeaderDisconnectedDialog", 20);
                Assert.Contains("GroupRideLeaderDisconnectedDialog/UILabel: Text \"Leader disconnected\"", left);
            }
            finally
            {
                EndTheRideOfTheEvent(SocialRide, leader);
            }
        }

        // The Sunday Social Ride on the short Payerne Sprint route, led by the rider of the app: the leader rides
        // without the magnet, sees the member among the nearby riders, and at the route's end gets the code's
        // group-ride end dialog, whose button leads to the ride's activity detail.
        [Fact]
        public void TheLeadersGroupRideEndsWithTheGroupRideEndDialog()
        {
            var leader = ride.LogInAsANewRiderWithTheTrainer();
            var member = JoinTheRoom(new RoomId(RideKind.OnlineRace, SocialRide), 0f);
            using var groupRide = new MovedEvent(app.Server.Store, SocialRide, DateTime.UtcNow.AddSeconds(25), new[] { leader.Id, member.Info.Id },
                ("leader_id", leader.Id), ("routeid", PayerneSprint));
            member.RaceStartUtc = groupRide.StartUtc;
            // At 6 m/s from the start, the member stays near the leader on the short route.
            member.Speed = 6f;
            try
            {
                OpenTheEvent("Sunday Social Ride", "ActionButton");
                app.WaitFor("WarmUpDialog", 30);
                string riding = app.WaitFor(s => Ridden(s, "00:00:03") && s.Contains(member.Info.Username), 60);
                Assert.Contains($"NearbyRidersViewDesktop/RiderView/riderNameLabel: Text \"{member.Info.Username}\"", riding);
                // The leader rides without the magnet, so no magnet detail is shown.
                Assert.DoesNotContain("DetailMagnetView", riding);

                // its button waits for the server's confirmation of the finish: disabled in the frame the dialog appears
                string end = app.WaitFor(s => s.Contains("EndGroupRideDialog"), 120, step: 0f);
                Assert.Contains("EndGroupRideDialog/dialogTitleLabel: Text \"The group ride is over.\"", end);
                Assert.Contains("EndGroupRideDialog/MainButton: Button (disabled)", end);
                // The confirmation then enables the button within 20 s.
                Assert.DoesNotContain("EndGroupRideDialog/MainButton: Button (disabled)", app.WaitFor(s => !s.Contains("EndGroupRideDialog/MainButton: Button (disabled)"), 20));
                app.Execute("click End group ride");
                Assert.Contains("ActivityDetailScreenDesktop", app.WaitFor("ActivityDetailScreenDesktop", 20));
                app.Execute("click CloseButton");
                app.WaitFor("DashboardScreenDesktop");
            }
            finally
            {
                EndTheRideOfTheEvent(SocialRide, member);
            }
        }
    }
}
