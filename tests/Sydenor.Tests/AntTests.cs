using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant.Scan;
using Xunit;

namespace Sydenor.Tests
{
    // The rider's ANT+ sensors through the ANT_DLL stand-in: its FE-C trainer (the app names it "Neo Smart - 4217" from
    // its manufacturer page), heart-rate strap ("Tacx - 3051"), power meter and stride sensor ("Tacx - 1188"), switched
    // on by the player's ant command, their values the ones the ble command sets.
    [Collection("app")]
    public class AntTests
    {
        const string Trainer = "Neo Smart - 4217", Strap = "Tacx - 3051";

        readonly AppFixture app;

        public AntTests(AppFixture app)
        {
            this.app = app;
        }

        // The player program with the ANT USB stick plugged in (the library looks for it once, at the first log-in, so
        // the shared app has none): a new user logs in with Bluetooth off and only the FE-C trainer and the strap on,
        // and Connect's autoscan pairs them; then the commands run.
        string RunWithTheTrainerAndTheStrap(string commands, bool subscription = false)
        {
            // Each run gets a new user of 10 hex digits and its own data folder, so runs share no
            // remembered state.
            string name = "a" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var user = app.Server.Store.AddUser(name + "@sydenor.test", "Secret123!", name);
            if (subscription) app.Server.Store.GiveSubscription(user.Id);
            return app.RunPlayer(Path.Combine(app.DataRoot, "ant-" + name),
                "ant plug\nant off\nant on 4217\nant on 3051\nble off\n" +
                $"type Email {user.Email}\ntype Password Secret123!\nclick LOG IN\nwait 3\nclick Cycling\nwait 1\nclick Road bike\nwait 3\n" +
                "click Connect\nwait 12\nble on\n" + commands + "quit\n");
        }

        /// <summary>
        /// When the label isn't on the screen, the group does not match and this gives an empty
        /// string rather than throwing.
        /// </summary>
        static string Label(string screen, string path) => Regex.Match(screen, Regex.Escape(path) + ": Text \"([^\"]*)\"").Groups[1].Value;

        [Fact]
        public void TheScanListsTheAntSensorsBesideTheBluetoothOnesAndTheTrainerAndTheStrapArePaired()
        {
            string output = RunWithTheTrainerAndTheStrap("ant on\nclick powerSourceView/ChangeButton\nwait 8\nscreen\nclick CloseButton\nwait 1\nscreen\n");
            // The output is split at the last mention of the scan screen: the scan list is looked
            // for before it and the paired sources from it on.
            int close = output.LastIndexOf("ScanDevicesScreenDesktop", StringComparison.Ordinal);
            string list = output.Substring(0, close), paired = output.Substring(close);
            // The trainer is listed twice, once under its Bluetooth name and once under the name
            // from its ANT manufacturer page.
            Assert.Contains("nameLabel: Text \"Smart Trainer 4217\"", list);
            Assert.Contains($"nameLabel: Text \"{Trainer}\"", list);
            Assert.Contains("nameLabel: Text \"Power Meter - 5120\"", list);
            Assert.Contains($"powerSourceView/NameLabel: Text \"{Trainer}\"", paired);
            Assert.Contains($"controllableSourceView/NameLabel: Text \"{Trainer}\"", paired);
            Assert.Contains("controllableSourceView/ConnectionStatusLabel: Text \"Connected\"", paired);
            Assert.Contains($"heartRateSourceView/NameLabel: Text \"{Strap}\"", paired);
            Assert.Contains("heartRateSourceView/ConnectionStatusLabel: Text \"Connected\"", paired);
        }

        [Fact]
        public void TheDashboardShowsTheValuesOfTheAntPagesAndTheStrideSensorGivesARunnersSpeedAndCadence()
        {
            string output = RunWithTheTrainerAndTheStrap(
                "ble power 210\nble cadence 88\nble heartrate 132\nclick CloseButton\nwait 3\nscreen\n" +
                "ble speed 12\nble cadence 170\nant on Stride\nclick Running\nwait 2\nclick Connect\nwait 2\nclick speedSourceView/ChangeButton\nwait 6\n" +
                "click Tacx - 1188\nwait 9\nclick CloseButton\nwait 1\nclick CloseButton\nwait 3\nscreen\n");
            // The cycling values are read only from the output before the running dashboard's
            // first dump, so the two dashboards' labels can't be mixed up.
            int running = output.LastIndexOf("CurrentValuesViewRunning", StringComparison.Ordinal);
            Assert.True(running > 0);
            string cycling = output.Substring(0, running);
            Assert.Equal("210", Label(cycling, "CurrentValuesViewCycling/powerLabel"));
            Assert.Equal("88", Label(cycling, "CurrentValuesViewCycling/cadenceLabel"));
            Assert.Equal("132", Label(cycling, "CurrentValuesViewCycling/heartRateLabel"));
            // the stride sensor's 12 km/h and 170 steps a minute
            Assert.Equal("5:00", Label(output, "CurrentValuesViewRunning/paceLabel"));
            Assert.Equal("170", Label(output, "CurrentValuesViewRunning/cadenceLabel"));
        }

        [Fact]
        public void ARideOnTheRouteSendsItsGradeToTheFecTrainer()
        {
            string output = RunWithTheTrainerAndTheStrap(
                "ble power 200\nble cadence 85\nclick CloseButton\nwait 1\nclick Training\nclick Start\nwait 15\nscreen\nant\n", subscription: true);
            Assert.Contains("TrainingScreenDesktop", output);
            // the route's first grade, +1.4 % on the ride's slope label
            double grade = double.Parse(Regex.Match(output, "trainer grade ([0-9.-]+) %", RegexOptions.RightToLeft).Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(grade, 1.35, 1.45);
            // The trainer gets only a grade during the ride and never a target power.
            Assert.DoesNotContain("trainer target", output);
        }

        [Fact]
        public void TheManufacturerAndProductPagesFillThePairedTrainersDetails()
        {
            string details = RunWithTheTrainerAndTheStrap("click controllableSourceView/ChangeButton\nwait 3\nscreen\n");
            Assert.Contains($"SelectedDeviceView/NameLabel: Text \"{Trainer}\"", details);
            Assert.Contains("InfoView/manufactureValueLabel: Text \"Tacx\"", details);
            Assert.Contains("InfoView/modelValueLabel: Text \"Neo Smart\"", details);
            Assert.Contains("InfoView/hardwareValueLabel: Text \"2\"", details);
            Assert.Contains("InfoView/softwareValueLabel: Text \"1.4\"", details);
            Assert.Contains("InfoView/serialValueLabel: Text \"4217\"", details);
        }

        // A stick that hands the test's pages to the device's channel.
        sealed class Stick : IAntHwInterface
        {
            public DataReceivedCallback Received;
            public AntState AntState => AntState.Ready;
            public event AntStateChanged AntStateChangedEvent;
            public bool IsDisposed => false;
            /// <summary>
            /// This stick never scans, so devices reach it only through CreateDevice.
            /// </summary>
            public bool StartScan(Action<IAntHwInterface, AntChannelInfo> channelDiscovered) => false;
            public void StopScan() { }
            /// <summary>
            /// The callback is kept so that the test can hand pages straight to the device's
            /// channel.
            /// </summary>
            public bool OpenChannel(ChannelConfiguration config, DataReceivedCallback dataReceived) { Received = dataReceived; return true; }
            public void CloseChannel(ChannelConfiguration config) { }
            public bool SendAcknowledgedData(ChannelConfiguration config, byte[] data) => true;
            public void Dispose() { }
        }

        // The speed and cadence sensor's revolution counts and event times (1/1024 s) wrap at 16 bits; a page lost
        // between two spans their revolutions; a repeated page (no new event) keeps the values.
        [Fact]
        public void SpeedAndCadenceCountAcrossTheSixteenBitWrapAndAMissingPage()
        {
            var id = new AntChannelId(7730, (byte)AntDeviceType.SpeedAndCadence, 1);
            var info = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.ANT, id).Name("S&C").Build();
            var stick = new Stick();
            var environment = DeviceEnvironment.GetInstance();
            var device = AntDeviceFactory.CreateDevice(info, environment, stick);
            var config = new ChannelConfiguration(id);
            // There are four little-endian 16-bit values on this platform, 8 bytes in all, in the
            // order crank time, crank count, wheel time, wheel count.
            byte[] Page(ushort crankTime, ushort crankCount, ushort wheelTime, ushort wheelCount)
            {
                var page = new List<byte>();
                foreach (var value in new[] { crankTime, crankCount, wheelTime, wheelCount }) page.AddRange(BitConverter.GetBytes(value));
                return page.ToArray();
            }

            stick.Received(stick, config, Page(65000, 65534, 65100, 65530));
            // two seconds later, the page of the second between lost: 3 crank and 8 wheel revolutions
            var next = Page(65000 + 2048 - 65536, 1, 65100 + 2048 - 65536, 2);
            stick.Received(stick, config, next);
            // The same page sent again brings no new event, so it must leave the values above
            // unchanged.
            stick.Received(stick, config, next);

            // 3 revolutions in 2 s, times 60, is 90 rpm.
            Assert.Equal(90, device.CurrentValue(SydenorAttribute.Cadence).Value, 6);
            // 8 wheel revolutions in 2 s is 4 revolutions a second, times the wheel circumference.
            Assert.Equal(4 * environment.WheelCircumference, device.CurrentValue(SydenorAttribute.Speed).Value, 6);
        }
    }
}
