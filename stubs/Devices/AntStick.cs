// Stand-in for the ANT library ANT_DLL and the ANT USB stick it drives, managed half: the native library built from
// stubs/Native/ANT_DLL.c hands each of its functions to Handle. The stick keeps its 8 channels as the radio does: a
// channel is assigned, gets its channel id, period and RF frequency, is opened and closed (EVENT_CHANNEL_CLOSED follows a
// close), and a configuration message that the channel's state refuses answers false (the library's failed response).
// An open slave channel receives the broadcasts of the sensor that matches its channel id (0 fields are wildcards) on
// the ANT+ frequency of a network with a key; in Rx scan mode channel 0 receives every sensor's broadcasts. With the
// lib config flags set the messages carry the flagged extension (device id, RSSI), as the library gives them. An
// acknowledged message goes to the channel's sensor (EVENT_TRANSFER_TX_COMPLETED, or _FAILED without one). Events come
// from the stick's receive thread, 4 messages a second a channel (the ANT+ channel periods are ~8100/32768 s).
// The sensors are AntSensors; the player's `ant` commands plug the stick, switch the sensors on and off and print
// the trainer's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Sydenor.Devices
{
    public static class AntStick
    {
        const string Library = "ANT_DLL";
        const int MaxChannels = 8;
        const byte AntPlusFrequency = 57;
        const byte EventTransferTxCompleted = 0x05, EventTransferTxFailed = 0x06, EventChannelClosed = 0x07;
        const byte EventRxBroadcast = 0x9A, EventRxFlagBroadcast = 0xA3;
        const byte FlagDeviceId = 0x80, FlagRssi = 0x40;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int Handler(int function, int channel, int a, int b, int c, IntPtr data);

        [DllImport(Library)]
        static extern void StandInAntRegister(Handler handler);

        [DllImport(Library)]
        static extern int StandInAntEvent(byte channel, byte eventId, byte[] message, int length);

        sealed class Channel
        {
            public bool Assigned, Open, Scan;
            public byte Network;
            public ushort DeviceNumber, Period;
            public byte DeviceType, TransmissionType, Frequency;
        }

        static Handler handler; // kept alive as long as the native side holds it
        static readonly object radio = new object();
        static readonly Channel[] channels = Enumerable.Range(0, MaxChannels).Select(_ => new Channel()).ToArray();
        static readonly Dictionary<byte, byte[]> networkKeys = new Dictionary<byte, byte[]>();
        static readonly Queue<(byte channel, byte eventId, byte[] message)> events = new Queue<(byte, byte, byte[])>();
        static byte libConfig;
        static Thread receiver;
        static bool initialized;

        // An ANT USB stick in the machine: ANT_Init finds none until the player's `ant plug`.
        public static bool Plugged { get; private set; }

        public static List<AntSensors.Sensor> Sensors { get; } = AntSensors.Create();

        // Gives the native library its handler (stubs/Native/ANT_DLL.c).
        public static void Register()
        {
            handler = Handle;
            StandInAntRegister(handler);
        }

        static int Handle(int function, int number, int a, int b, int c, IntPtr data)
        {
            lock (radio)
            {
                var channel = number < MaxChannels ? channels[number] : null;
                switch (function)
                {
                    case 0: // ANT_Init
                        if (!Plugged) return 0;
                        if (!initialized)
                        {
                            initialized = true;
                            receiver = new Thread(Receive) { IsBackground = true, Name = "ANT receive" };
                            receiver.Start();
                        }
                        return 1;
                    case 1: // ANT_Close
                        initialized = false;
                        foreach (var ch in channels) { ch.Assigned = ch.Open = ch.Scan = false; }
                        networkKeys.Clear();
                        events.Clear();
                        Monitor.PulseAll(radio);
                        return 1;
                    case 2: // ANT_SetNetworkKey
                        if (!initialized || data == IntPtr.Zero) return 0;
                        var key = new byte[8];
                        Marshal.Copy(data, key, 0, 8);
                        networkKeys[(byte)a] = key;
                        return 1;
                    case 3: // ANT_SetLibConfig
                        if (!initialized) return 0;
                        libConfig = (byte)a;
                        return 1;
                    case 4: // ANT_AssignChannel
                        if (!initialized || channel == null || channel.Assigned) return 0;
                        channel.Assigned = true;
                        channel.Network = (byte)b;
                        return 1;
                    case 5: // ANT_SetChannelId
                        if (!Configurable(channel)) return 0;
                        channel.DeviceNumber = (ushort)a;
                        channel.DeviceType = (byte)b;
                        channel.TransmissionType = (byte)c;
                        return 1;
                    case 6: // ANT_SetChannelPeriod
                        if (!Configurable(channel)) return 0;
                        channel.Period = (ushort)a;
                        return 1;
                    case 7: // ANT_SetChannelRFFreq
                        if (!Configurable(channel)) return 0;
                        channel.Frequency = (byte)a;
                        return 1;
                    case 8: // ANT_OpenChannel
                        if (!Configurable(channel) || channels[0].Scan) return 0;
                        channel.Open = true;
                        return 1;
                    case 9: // ANT_CloseChannel
                        if (channel == null || !channel.Open) return 0;
                        channel.Open = channel.Scan = false;
                        Post((byte)number, EventChannelClosed, new byte[] { (byte)number });
                        return 1;
                    case 10: // ANT_OpenRxScanMode: channel 0 receives all, the other channels closed
                        if (!Configurable(channels[0]) || channels.Any(ch => ch.Open)) return 0;
                        channels[0].Open = channels[0].Scan = true;
                        return 1;
                    case 11: // ANT_SendAcknowledgedData
                        if (channel == null || !channel.Open || channel.Scan || data == IntPtr.Zero) return 0;
                        var page = new byte[8];
                        Marshal.Copy(data, page, 0, 8);
                        var sensor = Heard(channel).FirstOrDefault();
                        sensor?.Acknowledged(page);
                        Post((byte)number, sensor != null ? EventTransferTxCompleted : EventTransferTxFailed, new byte[] { (byte)number });
                        return 1;
                    default:
                        return 0;
                }
            }
        }

        static bool Configurable(Channel channel) => initialized && channel != null && channel.Assigned && !channel.Open;

        static void Post(byte channel, byte eventId, byte[] message)
        {
            events.Enqueue((channel, eventId, message));
            Monitor.PulseAll(radio);
        }

        // The sensors that an open channel hears: on the ANT+ frequency of a network with a key, matching its channel id.
        static IEnumerable<AntSensors.Sensor> Heard(Channel channel) =>
            !channel.Open || channel.Frequency != AntPlusFrequency || !networkKeys.ContainsKey(channel.Network)
                ? Enumerable.Empty<AntSensors.Sensor>()
                : Sensors.Where(s => s.On && (channel.Scan ||
                                                   (channel.DeviceNumber == 0 || channel.DeviceNumber == s.DeviceNumber) &&
                                                   (channel.DeviceType == 0 || (channel.DeviceType & 0x7F) == s.DeviceType) &&
                                                   (channel.TransmissionType == 0 || channel.TransmissionType == s.TransmissionType)));

        // The stick's receive thread: the queued events, and every 250 ms a message of each sensor to the channels
        // that hear it (a slave channel takes the first sensor that matches, as it pairs with one master).
        static void Receive()
        {
            var next = DateTime.UtcNow;
            lock (radio)
            {
                while (initialized)
                {
                    while (events.Count > 0)
                    {
                        var (ch, id, message) = events.Dequeue();
                        StandInAntEvent(ch, id, message, message.Length);
                    }
                    if (DateTime.UtcNow >= next)
                    {
                        next = next.AddMilliseconds(250);
                        var pages = Sensors.ToDictionary(s => s, s => s.NextPage());
                        for (byte n = 0; n < MaxChannels; n++)
                        {
                            var channel = channels[n];
                            foreach (var sensor in channel.Scan ? Heard(channel) : Heard(channel).Take(1))
                                Broadcast(n, sensor, pages[sensor]);
                        }
                    }
                    Monitor.Wait(radio, TimeSpan.FromMilliseconds(Math.Max(1, (next - DateTime.UtcNow).TotalMilliseconds)));
                }
            }
        }

        // A broadcast as the library's receive buffer holds it: channel, 8 data bytes, then the flagged extension.
        static void Broadcast(byte channel, AntSensors.Sensor sensor, byte[] page)
        {
            var message = new List<byte> { channel };
            message.AddRange(page);
            byte flags = (byte)(libConfig & (FlagDeviceId | FlagRssi));
            if (flags != 0)
            {
                message.Add(flags);
                if ((flags & FlagDeviceId) != 0)
                    message.AddRange(new[] { (byte)sensor.DeviceNumber, (byte)(sensor.DeviceNumber >> 8), sensor.DeviceType, sensor.TransmissionType });
                if ((flags & FlagRssi) != 0)
                    message.AddRange(new byte[] { 0x20, unchecked((byte)(sbyte)sensor.Rssi), 0x00 }); // measurement type, dBm, threshold
            }
            StandInAntEvent(channel, flags != 0 ? EventRxFlagBroadcast : EventRxBroadcast, message.ToArray(), message.Count);
        }

        // The player's `ant` command: `ant plug` / `ant unplug` puts the ANT USB stick in and takes it out (the app's
        // library looks for it once, when the device manager starts at the first log-in); `ant on` / `ant off` switches
        // the sensors on (they broadcast; they are on at first) and off, `ant on NAME` / `ant off NAME` one of them (NAME
        // the start of its name or its device number); `ant` alone prints the stick, the sensors and the FE-C trainer's
        // state.
        public static string Command(string arg)
        {
            var parts = arg.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string what = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
            string value = parts.Length > 1 ? parts[1].Trim() : "";
            var named = Sensors.Where(s => value.Length == 0 ||
                                           s.Name.StartsWith(value, StringComparison.OrdinalIgnoreCase) || s.DeviceNumber.ToString() == value).ToList();
            lock (radio)
            {
                switch (what)
                {
                    case "plug":
                    case "unplug":
                        Plugged = what == "plug";
                        break;
                    case "on" when named.Count > 0:
                    case "off" when named.Count > 0:
                        named.ForEach(s => s.On = what == "on");
                        break;
                    case "": break;
                    default: return "usage: ant, ant plug|unplug, ant on|off [SENSOR-NAME-OR-NUMBER]\n";
                }
                var trainer = AntSensors.TrainerControl;
                return "ant " + (Plugged ? "stick plugged" : "no stick") + (initialized ? " open" : "") + ", " +
                       string.Join(", ", Sensors.Select(s => $"{s.Name} {s.DeviceNumber}" + (s.On ? " on" : " off"))) +
                       (trainer.TargetPower is short target ? $", trainer target {target} W" : "") +
                       $", trainer grade {(trainer.Grade / 100.0).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)} %\n";
            }
        }
    }
}
