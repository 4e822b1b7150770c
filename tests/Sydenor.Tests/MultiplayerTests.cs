using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using MPCommon;
using MPCommon.Messages;
using Xunit;

namespace Sydenor.Tests
{
    // Rides with other riders on the multiplayer server stand-in. The rider whose screen is asserted rides in the shared
    // app (a new advanced rider with a subscription and the app's simulated trainer); the other rider is a client of
    // the project's own MPCommon.Client that the test drives in the same room, as a second app would.
    [Collection("app")]
    public class MultiplayerTests
    {
        const int Yvonand = 78174;

        readonly AppFixture app;

        public MultiplayerTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        // The other rider: its info, and its runtime data at the distance its device gives.
        sealed class OtherRider : IRouteClientWorker, IDisposable
        {
            readonly Client client;
            readonly Timer poll;
            public readonly RiderInfo Info;
            public volatile float Distance;
            public readonly List<int> SeenRiders = new List<int>();

            public OtherRider(Server.User user, RoomId room, string endPoint)
            {
                RoomId = room;
                Info = new RiderInfo { Id = user.Id, Username = user.Username, Firstname = "Other", Lastname = "Rider", Weight = 70, Ftp = 200, AvatarUrl = "", CountryCode = "ch", Team = "" };
                client = new Client("test", this);
                client.Start(endPoint);
                poll = new Timer(_ => { lock (client) client.Poll(); }, null, 0, 50);
            }

            public RoomId RoomId { get; }
            public ClientState State => client.State;
            public void FillRidersInfo(RidersInfoMessage msg) => msg.Riders.Add(Info);
            public void FillRidersRuntimeData(RidersRuntimeDataMessage msg) =>
                msg.RidersData.Add(new RiderRuntimeData { Id = Info.Id, Distance = Distance, Speed = 8f, Power = 180, Cadence = 85, Status = RiderStatus.Running });
            public void UpdateRidersInfo(RidersInfoMessage msg) { lock (SeenRiders) SeenRiders.AddRange(msg.Riders.Select(r => r.Id)); }
            public void UpdateRidersRuntimeData(RidersRuntimeDataMessage msg, RidersInfoRequestMessage infoRequestMsg) { }

            public void Dispose()
            {
                poll.Dispose();
                lock (client) client.Stop();
            }
        }

        Server.User LogInAsANewRiderWithTheSimulator()
        {
            string name = "r" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            lock (app.Server.Store) user.Profile["roles"] = new JsonArray("advanced");
            app.Server.Store.GiveSubscription(user.Id);
            app.LogInToTheDashboard(user.Email, "Secret123!");
            app.Execute("click menuButton");
            app.WaitFor("inRideSettingsButtonView");
            app.Execute("click inRideSettingsButtonView");
            app.WaitFor("SimulatorEnabledToggle");
            app.Execute("click SimulatorEnabledToggle");
            app.Execute("click CloseButton");
            app.WaitFor(s => !s.Contains("SettingsScreenDesktop"));
            app.Execute("click CloseButton");
            app.WaitFor(s => !s.Contains("MenuScreen"));
            return user;
        }

        [Fact]
        public void TwoRidersOnTheSameRouteSeeEachOther()
        {
            var user = LogInAsANewRiderWithTheSimulator();
            var other = app.Server.Store.AddUser("o" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@sydenor.test", "Secret123!", "otherrider" + user.Id);
            using var rider = new OtherRider(other, new RoomId(RideKind.Route, Yvonand), app.Server.Multiplayer.Address) { Distance = 150f };
            app.Execute("click Training");
            app.Execute("click Start");
            string ride = app.WaitFor(s => s.Contains(other.Username), 30);
            Console.WriteLine(ride);
            Assert.Contains(other.Username, ride);
        }
    }
}
