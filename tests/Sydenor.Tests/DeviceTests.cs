using System;
using System.IO;
using System.Text;
using Xunit;

namespace Sydenor.Tests
{
    // The rider's Bluetooth sensors through the OSXBLEPlugin stand-in: its simulated trainer ("Smart Trainer 4217"),
    // heart-rate strap ("HRM Strap 3051"), speed and cadence sensor and footpod, driven by the player's ble command.
    [Collection("app")]
    public class DeviceTests
    {
        /// <summary>
        /// The clicks and assertions find the simulated devices by these exact names.
        /// </summary>
        const string Trainer = "Smart Trainer 4217", Strap = "HRM Strap 3051";
        /// <summary>
        /// {0} is the new user's email. After logging in, the rider picks the Cycling sport and the
        /// Road bike.
        /// </summary>
        const string LogIn = "type Email {0}\ntype Password Secret123!\nclick LOG IN\nwait 3\nclick Cycling\nwait 1\nclick Road bike\nwait 3\n";

        readonly AppFixture app;

        public DeviceTests(AppFixture app)
        {
            this.app = app;
            app.LogOut();
        }

        string NewUser()
        {
            // Each test gets a fresh user, so no devices paired by earlier tests carry over. The
            // autoscan runs only when nothing is paired.
            string name = "d" + Guid.NewGuid().ToString("N").Substring(0, 10);
            return app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name).Email;
        }

        // Connect with nothing paired runs the autoscan, which pairs the trainer and the strap, then shows them.
        string AutoscanAsANewUser()
        {
            app.LogInToTheDashboard(NewUser(), "Secret123!");
            app.Execute("click Connect");
            // Both conditions are awaited, because either one alone can show up before the
            // autoscan has finished.
            return app.WaitFor(s => s.Contains("heartRateSourceView/NameLabel: Text \"" + Strap) && s.Contains("powerSourceView/ConnectionStatusLabel: Text \"Connected"));
        }

        // A player started with the settings in its config.ini: a new user's autoscan pairs the trainer, whose debug screen
        // (shown with DebugBleAdapter = true) is opened with the rider pedalling at 85 rpm; then the commands.
        string OnTheTrainersDebugScreen(string settings, string commands, StringBuilder log = null)
        {
            string dataDir = Path.Combine(app.DataRoot, "devices-" + Guid.NewGuid().ToString("N"));
            // config.ini goes in the company/product folder under the new data folder.
            string appDir = Path.Combine(dataDir, UnityEngine.Application.companyName, UnityEngine.Application.productName);
            Directory.CreateDirectory(appDir);
            File.WriteAllText(Path.Combine(appDir, "config.ini"), settings);
            // The cadence is set before login so the trainer already reports 85 rpm when the debug
            // screen opens. "wait 8" gives the autoscan time to pair. The null argument keeps the
            // default server.
            return app.RunPlayer(dataDir, "ble cadence 85\n" + string.Format(LogIn, NewUser()) + "click Connect\nwait 8\n" +
                                          "click controllableSourceView/ChangeButton\nwait 2\nclick DebugButton\nwait 3\n" + commands + "quit\n", null, log);
        }

        [Fact]
        public void TheScanListsTheSensorsWithTheirSignalAndThePairedOnesStayAcrossARestart()
        {
            string dataDir = Path.Combine(app.DataRoot, "devices-" + Guid.NewGuid().ToString("N"));
            // with the radio off, Connect's autoscan finds nothing and leaves the user on the paired devices
            string first = app.RunPlayer(dataDir, "ble off\n" + string.Format(LogIn, NewUser()) + "click Connect\nwait 1\nble on\nwait 1\n" +
                                                  "click powerSourceView/ChangeButton\nwait 3\nscreen\nclick " + Trainer + "\nwait 3\nclick CloseButton\nwait 1\n" +
                                                  "click heartRateSourceView/ChangeButton\nwait 3\nclick " + Strap + "\nwait 3\nclick CloseButton\nwait 1\nquit\n");
            Assert.Contains("ScannedDeviceItemView[0]/nameLabel: Text \"" + Trainer + "\"", first);
            // Only the prefix of the signal image is checked, because the signal strength varies.
            Assert.Contains("ScannedDeviceItemView[0]/signalImageView/UIImage: Image \"signal-", first);

            // the ble command's state line parts the two screens
            string second = app.RunPlayer(dataDir, "wait 3\nclick CurrentValuesViewCycling\nwait 3\nscreen\nble\n" +
                                                   "click heartRateSourceView/ChangeButton\nwait 2\nclick Disconnect\nwait 1\nclick CloseButton\nwait 1\nscreen\nquit\n");
            // Substring throws if the state line is not found, which fails the test there.
            int unpaired = second.IndexOf("ble BLEStatePowerOn", StringComparison.Ordinal);
            string paired = second.Substring(0, unpaired), after = second.Substring(unpaired);
            Assert.Contains("powerSourceView/NameLabel: Text \"" + Trainer + "\"", paired);
            Assert.Contains("controllableSourceView/NameLabel: Text \"" + Trainer + "\"", paired);
            Assert.Contains("heartRateSourceView/NameLabel: Text \"" + Strap + "\"", paired);
            // unpaired, the strap's heart rate is gone from the dashboard, the trainer's power is there
            Assert.Contains("CurrentValuesViewCycling/powerLabel: Text", after);
            Assert.DoesNotContain("CurrentValuesViewCycling/heartRateLabel", after);
        }

        [Fact]
        public void TheDashboardShowsTheRidersPowerCadenceAndHeartRateFromTheSensors()
        {
            AutoscanAsANewUser();
            app.Execute("ble power 200");
            app.Execute("ble cadence 85");
            app.Execute("ble heartrate 140");
            app.Execute("click CloseButton");
            // Both values are awaited, since the sensors' values reach the dashboard separately.
            string dashboard = app.WaitFor(s => s.Contains("powerLabel: Text \"200\"") && s.Contains("heartRateLabel: Text \"140\""));
            Assert.Contains("CurrentValuesViewCycling/powerLabel: Text \"200\"", dashboard);
            Assert.Contains("CurrentValuesViewCycling/cadenceLabel: Text \"85\"", dashboard);
            Assert.Contains("CurrentValuesViewCycling/heartRateLabel: Text \"140\"", dashboard);

            app.Execute("ble power 260");
            Assert.Contains("CurrentValuesViewCycling/powerLabel: Text \"260\"", app.WaitFor("powerLabel: Text \"260\""));
        }

        [Fact]
        public void AClassicTrainerFromTheCatalogueGivesThePowerOfItsCurveAtTheSpeedSensorsSpeed()
        {
            app.LogInToTheDashboard(NewUser(), "Secret123!");
            app.Execute("ble off"); // no autoscan pairing: the trainer stays off the set
            app.Execute("click Connect");
            app.WaitFor("CyclingPairedDevicesScreenDesktop");
            app.Execute("ble on");
            app.Execute("ble speed 20");
            app.Execute("click speedSourceView/ChangeButton");
            app.WaitFor("Kinetic");
            app.Execute("click Kinetic");
            app.Execute("click Fluid 2");
            app.WaitFor("700 x 23C");
            app.Execute("click 700 x 23C");
            app.Execute("click CONTINUE");
            app.WaitFor("nameLabel: Text \"Speed Cadence 7730\"");
            app.Execute("click Speed Cadence 7730");
            app.WaitFor("SelectedDeviceView/NameLabel: Text \"Speed Cadence 7730\"");
            app.Execute("click CloseButton");
            app.Execute("click CloseButton");
            // Kinetic Fluid 2 in the server's catalogue: 5.24482 v + 0.019168 v^3 W at v km/h
            string dashboard = app.WaitFor("powerLabel: Text \"258\"");
            Assert.Contains("CurrentValuesViewCycling/powerLabel: Text \"258\"", dashboard);
            // The speed is shown with one decimal.
            Assert.Contains("CurrentValuesViewCycling/speedLabel: Text \"20.0\"", dashboard);
        }

        // The debug screen sets the trainer's target power through ResistanceController: 100 W at the start, +10 W.
        [Fact]
        public void TheDeviceDebugScreenShowsTheTrainersValuesAndSetsItsTargetPower()
        {
            // The target starts at 100 W, and "+10 W" raises it to 110 W. The trainer's current
            // power follows it.
            string output = OnTheTrainersDebugScreen("DebugBleAdapter = true\n", "screen\nclick +10 W\nwait 3\nscreen\n");
            Assert.Contains("DebugScreen/deviceInfoLabel: Text \"" + Trainer + "\nStatus: Connected\n", output);
            Assert.Contains("\nCadence: 85\"", output);
            Assert.Contains("DebugScreen/targetPowerLabel: Text \"100 W\"", output);
            Assert.Contains("DebugScreen/currentPowerLabel: Text \"100 W\"", output);
            Assert.Contains("DebugScreen/currentPowerLabel: Text \"110 W\"", output);
        }

        // A target power that the muted trainer never answers expires after the command timeout (3 s) and is sent again,
        // which the trainer applies once it answers.
        [Fact]
        public void ATargetPowerTheTrainerDoesNotAnswerExpiresAndIsSentAgain()
        {
            var log = new StringBuilder();
            // The StringBuilder collects the player's log, where the expiry line is checked.
            string output = OnTheTrainersDebugScreen("DebugBleAdapter = true\nDebugBleService = true\n",
                "ble mute " + Trainer + "\nclick +10 W\nwait 5\nscreen\nble unmute " + Trainer + "\nwait 5\nscreen\n", log);
            // The last state line comes from the unmute, so the first part covers the time the
            // trainer was muted.
            int unmuted = output.LastIndexOf("ble BLEStatePowerOn", StringComparison.Ordinal);
            string muted = output.Substring(0, unmuted), after = output.Substring(unmuted);
            // The target already shows 110 W while the current power stays at 100 W: the target
            // changes without the trainer's answer.
            Assert.Contains("DebugScreen/targetPowerLabel: Text \"110 W\"", muted);
            Assert.Contains("DebugScreen/currentPowerLabel: Text \"100 W\"", muted);
            Assert.Contains("Command expired: SetTargetPower", log.ToString());
            Assert.Contains("DebugScreen/currentPowerLabel: Text \"110 W\"", after);
        }

        [Fact]
        public void WithBluetoothOffConnectSaysSo()
        {
            app.LogInToTheDashboard(NewUser(), "Secret123!");
            app.Execute("ble off");
            // The finally block turns the radio back on for the tests that share this app.
            try
            {
                app.Execute("click Connect");
                Assert.Contains("MessageLabel: Text \"Bluetooth is turned off.\"", app.WaitFor("Bluetooth is turned off."));
            }
            finally
            {
                app.Execute("ble on");
            }
        }

        [Fact]
        public void ASensorThatGoesOutOfRangeIsShownDisconnectedAndReconnectsWhenBack()
        {
            AutoscanAsANewUser();
            app.Execute("ble away " + Strap);
            try
            {
                // The wait is for "Connected" to disappear. The text shown while the strap is away
                // is not pinned.
                string away = app.WaitFor(s => !s.Contains("heartRateSourceView/ConnectionStatusLabel: Text \"Connected\""));
                Assert.Contains("heartRateSourceView/NameLabel: Text \"" + Strap + "\"", away);
                Assert.DoesNotContain("heartRateSourceView/ConnectionStatusLabel: Text \"Connected\"", away);
            }
            finally
            {
                app.Execute("ble back " + Strap);
            }
            Assert.Contains("heartRateSourceView/ConnectionStatusLabel: Text \"Connected\"", app.WaitFor("heartRateSourceView/ConnectionStatusLabel: Text \"Connected\""));
        }

        // Bluetooth turned off and on again while the scan list is open: the scan goes on, and lists a sensor that comes
        // in range after.
        [Fact]
        public void TheScanGoesOnWhenBluetoothIsTurnedOffAndOnAgain()
        {
            app.LogInToTheDashboard(NewUser(), "Secret123!");
            app.Execute("ble off"); // no autoscan pairing
            app.Execute("click Connect");
            app.WaitFor("CyclingPairedDevicesScreenDesktop");
            // The strap is out of range before the radio comes on, so the scan can list it only
            // after the off/on toggle.
            app.Execute("ble away " + Strap);
            try
            {
                app.Execute("ble on");
                app.Execute("click heartRateSourceView/ChangeButton");
                app.WaitFor("ScannedDeviceItemView");
                app.Execute("ble off");
                app.Execute("wait 1");
                app.Execute("ble on");
                app.Execute("wait 1");
                app.Execute("ble back " + Strap);
                Assert.Contains("nameLabel: Text \"" + Strap + "\"", app.WaitFor("nameLabel: Text \"" + Strap));
            }
            finally
            {
                // Both are restored even if the wait fails. Repeating "ble on" leaves the radio
                // on.
                app.Execute("ble on");
                app.Execute("ble back " + Strap);
            }
        }
    }
}
