using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Server;
using Xunit;

namespace Sydenor.Tests
{
    // The program as a user starts it: the API server stand-in and the player running the first scene, once per test run
    // (the app's bootstrapper runs once per process, as in Unity). The player has its own main thread, which runs frames
    // between the tests' commands, as the player program does.
    public sealed class AppFixture : IDisposable
    {
        readonly BlockingCollection<Action> jobs = new BlockingCollection<Action>();
        readonly Thread mainThread;
        Player.Player player;

        public AppFixture()
        {
            DataRoot = Path.Combine(Path.GetTempPath(), "sydenor-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataRoot);
            // Port 0 makes the system pick a free port, and the port is released again before the
            // server binds to it.
            Server = ApiServer.Start($"http://127.0.0.1:{FreePort()}/", null, null);
            TimeServer = TimeServer.Start(new Uri(Server.Url).Port);
            Server.Multiplayer = MultiplayerServer.Start(FreePort());
            Server.Store.IsIssuedStoreReceipt = UnityEngine.Purchasing.StandardPurchasingModule.IsIssuedReceipt;
            mainThread = new Thread(MainLoop) { IsBackground = true, Name = "Player main thread" };
            mainThread.Start();
            // The constructor blocks until the player has started and run 4 s of frames, so the
            // first test finds the first scene loaded.
            OnPlayer(p =>
            {
                p.Start(DataRoot, Server.Url);
                p.Run(4f);
                return 0;
            });
        }

        public string DataRoot { get; }
        public ApiServer Server { get; }
        public TimeServer TimeServer { get; }

        void MainLoop()
        {
            player = new Player.Player();
            // The loop ends only after CompleteAdding is called and the queued jobs have run.
            while (!jobs.IsCompleted)
            {
                // A job is waited for for up to one frame time. When none comes, a frame runs, so
                // the app keeps going between commands.
                if (jobs.TryTake(out var job, (int)(Player.Player.FrameTime * 1000))) job();
                else if (UnityEngine.PlayerLoop.IsMainThread) player.Run(0f);
            }
        }

        /// <summary>
        /// The action runs on the player's main thread and the caller blocks until it is done.
        /// Calling this from inside a job would wait forever.
        /// </summary>
        public T OnPlayer<T>(Func<Player.Player, T> action)
        {
            var done = new TaskCompletionSource<T>();
            jobs.Add(() =>
            {
                try
                {
                    done.SetResult(action(player));
                }
                catch (Exception e)
                {
                    // The exception is handed to the caller. GetResult rethrows it as it is, not
                    // wrapped in an AggregateException.
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public string Execute(string command) => OnPlayer(p => p.Execute(command));

        public string Screen() => OnPlayer(p => p.Screen());

        // Runs frames until the active UI shows the text, for at most the given time; returns the screen.
        public string WaitFor(string text, float seconds = 10f) => WaitFor(screen => screen.Contains(text), seconds);

        // The screen is checked after each step of frames; a step of 0 checks it after each frame, so that the screen
        // returned is the one of the frame in which it first showed (for a state that may last only a frame or two).
        public string WaitFor(Func<string, bool> shown, float seconds = 10f, float step = 0.2f)
        {
            return OnPlayer(p =>
            {
                string screen = p.Screen();
                // The wait grows by at least one frame time, so a step of 0 still stops after the
                // given seconds. The screen is returned even if the text never showed, so callers
                // must check it themselves.
                for (float waited = 0f; !shown(screen) && waited < seconds; waited += Math.Max(step, Player.Player.FrameTime))
                {
                    p.Run(step);
                    screen = p.Screen();
                }
                return screen;
            });
        }

        // From the login screen to the dashboard: log in, choose cycling and the road bike where the app asks for them.
        public void LogInToTheDashboard(string email, string password)
        {
            Execute("type Email " + email);
            Execute("type Password " + password);
            Execute("click LOG IN");
            // A first log-in asks for the sport; a user who has already chosen one goes straight
            // to the dashboard.
            if (!WaitFor(s => s.Contains("SportProfileSelectionScreen") || s.Contains("DashboardScreenDesktop")).Contains("SportProfileSelectionScreen")) return;
            Execute("click Cycling");
            WaitFor("Road bike");
            Execute("click Road bike");
            WaitFor("DashboardScreenDesktop");
        }

        // A new account (no subscription), logged in on the shared app: cycling on a road bike, on the dashboard.
        public Server.User LogInAsANewUser()
        {
            string name = "r" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            LogInToTheDashboard(user.Email, "Secret123!");
            return user;
        }

        // A new advanced rider with a subscription (cycling rides need one), logged in, the simulator turned on in the
        // menu's ride settings.
        public Server.User LogInAsANewRiderWithTheSimulator()
        {
            string name = "r" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            // The profile is changed under the store's lock, since the server's threads may read
            // it at the same time.
            lock (Server.Store) user.Profile["roles"] = new JsonArray("advanced");
            Server.Store.GiveSubscription(user.Id);
            LogInToTheDashboard(user.Email, "Secret123!");
            Execute("click menuButton");
            WaitFor("inRideSettingsButtonView");
            Execute("click inRideSettingsButtonView");
            WaitFor("SimulatorEnabledToggle");
            Execute("click SimulatorEnabledToggle");
            Execute("click CloseButton");
            WaitFor(s => !s.Contains("SettingsScreenDesktop"));
            Execute("click CloseButton");
            WaitFor(s => !s.Contains("MenuScreen"));
            return user;
        }

        // The player program itself, started on the given data folder with the commands as its input; returns what it printed
        // (its log, on standard error, goes to log if given).
        public string RunPlayer(string dataDir, string commands, string server = null, System.Text.StringBuilder log = null)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(Player.Player).Assembly.Location}\" --server {server ?? Server.Url} --data \"{dataDir}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using var process = Process.Start(start);
            process.ErrorDataReceived += (s, e) => log?.AppendLine(e.Data);
            // Standard error is read in the background so that a full error pipe can't stall the
            // player while its output is read to the end.
            process.BeginErrorReadLine();
            process.StandardInput.Write(commands);
            // Closing the input marks the end of the commands.
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            // The player must exit by itself within 60 s and with exit code 0.
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        // Back to the login screen as the menu's log out does, whatever the previous test left.
        public void LogOut()
        {
            OnPlayer(p =>
            {
                // a ride left open ends first, so that the app leaves its multiplayer room
                foreach (var ride in UnityEngine.Object.FindObjectsOfType<Sydenor.UI.Training.BaseTrainingScreenController>().OrderBy(r => r is Sydenor.UI.Training.TrainingScreenController))
                {
                    if (ride is Sydenor.UI.Training.TrainingScreenController route) route.ForceClose(); else ride.Close();
                }
                UnityEngine.Object.FindObjectOfType<Sydenor.UI.UIController>().Logout();
                p.Run(0.5f);
                return 0;
            });
            Assert.Contains("LoginScreenDesktop", WaitFor("LoginScreenDesktop"));
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            OnPlayer(p =>
            {
                p.Quit();
                return 0;
            });
            // Adding is completed only after Quit has run on the main thread, which lets MainLoop
            // finish.
            jobs.CompleteAdding();
            Server.Stop();
            TimeServer.Stop();
            Server.Multiplayer.Stop();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
