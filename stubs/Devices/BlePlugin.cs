// Stand-in for the macOS Bluetooth LE plug-in OSXBLEPlugin, managed half: the native library built from
// stubs/Native/OSXBLEPlugin.c hands each of its entry points to the handlers that Register gives it when the player
// starts. The radio answers as the plug-in does, on the main thread (CoreBluetooth's queue is the main one), through
// the callback that ConnectUnitySendMessageCallback received: "OnBluetoothMessage" with "${Type}~${Content}~..." in
// the formats that BleOsxHwInterface parses. The sensors are SimulatedSensors; the player's `ble` commands set the
// rider's values, switch the radio off and on, and take a sensor out of range or make it stop answering.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

namespace Sydenor.Devices
{
    public static class BlePlugin
    {
        const string Library = "OSXBLEPlugin";
        const string Success = "BleMessageStatusSuccess", Error = "BleMessageStatusError";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Call(IntPtr a, IntPtr b, IntPtr c);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void WriteCall(IntPtr peripheral, IntPtr service, IntPtr characteristic, IntPtr data, int length, int withResponse);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int RetrieveCall(IntPtr peripheral, IntPtr buffer, int size);

        [DllImport(Library)]
        static extern void StandInRegister(IntPtr[] table, int count);

        [DllImport(Library)]
        static extern void StandInSendMessage([MarshalAs(UnmanagedType.LPUTF8Str)] string objectName,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string command, [MarshalAs(UnmanagedType.LPUTF8Str)] string data);

        static Delegate[] handlers; // kept alive as long as the native side holds them
        static Timer timer;
        static readonly System.Random random = new System.Random(7);

        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static List<SimulatedPeripheral> Peripherals { get; private set; } = SimulatedSensors.Create();
        public static bool PoweredOn { get; private set; } = true;
        static bool initialized, scanning;
        static HashSet<string> scanFilter;
        static readonly HashSet<SimulatedPeripheral> pendingConnects = new HashSet<SimulatedPeripheral>();

        // Gives the native library its handlers, in the order of its table (stubs/Native/OSXBLEPlugin.c).
        public static void Register()
        {
            handlers = new Delegate[]
            {
                new Call((a, b, c) => Initialize()),
                new Call((a, b, c) => Release()),
                new Call((a, b, c) => Scan(Str(a))),
                new Call((a, b, c) => scanning = false),
                new Call((a, b, c) => Connect(Find(Str(a)))),
                new Call((a, b, c) => Disconnect(Find(Str(a)), true)),
                new Call((a, b, c) => { foreach (var p in Peripherals.Where(p => p.Connected)) Disconnect(p, true); }),
                new Call((a, b, c) => Disconnect(Find(Str(a)), false)),
                new Call((a, b, c) => DiscoverServices(Find(Str(a)))),
                new Call((a, b, c) => DiscoverCharacteristics(Find(Str(a))?.Service(Str(b)))),
                new Call((a, b, c) => Read(Find(Str(a))?.Characteristic(Str(b), Str(c)))),
                new Call((a, b, c) => Subscribe(Find(Str(a))?.Characteristic(Str(b), Str(c)))),
                new WriteCall(Write),
                new RetrieveCall(Retrieve)
            };
            StandInRegister(handlers.Select(Marshal.GetFunctionPointerForDelegate).ToArray(), handlers.Length);
            timer ??= new Timer(_ => PlayerLoop.Post(Tick), null, 1000, 1000);
        }

        static string Str(IntPtr p) => p == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(p);

        static SimulatedPeripheral Find(string address) =>
            address == null ? null : Peripherals.FirstOrDefault(p => string.Equals(p.Address, address, StringComparison.OrdinalIgnoreCase));

        // A message to the app, delivered on the main thread in a later frame, in order.
        static void Send(params object[] parts)
        {
            string message = string.Join("~", parts);
            PlayerLoop.Post(() => StandInSendMessage("BluetoothLEReceiver", "OnBluetoothMessage", message));
        }

        static string State => PoweredOn ? "BLEStatePowerOn" : "BLEStatePowerOff";

        static void Initialize()
        {
            initialized = true;
            Send(3, State); // ManagerStateUpdated
        }

        static void Release()
        {
            initialized = scanning = false;
            foreach (var p in Peripherals) p.Disconnected();
            Send(1); // HwInterfaceDeInitialized
        }

        static void Scan(string services)
        {
            scanFilter = string.IsNullOrEmpty(services) ? null : new HashSet<string>(services.Split('|'), StringComparer.OrdinalIgnoreCase);
            scanning = true;
            Advertise();
        }

        static void Advertise()
        {
            if (!scanning || !PoweredOn) return;
            foreach (var p in Peripherals.Where(p => p.InRange)) // sensors that take several connections go on advertising
            {
                var advertised = p.AdvertisedServices.Select(Gatt.String).ToList();
                if (scanFilter != null && !advertised.Any(scanFilter.Contains)) continue;
                Send(4, p.Info, p.Rssi + random.Next(-3, 4), 1, "AdvServiceUUIDs-" + string.Join("|", advertised)); // PeripheralDiscovered
            }
        }

        static void Connect(SimulatedPeripheral p)
        {
            if (p == null || !PoweredOn) return;
            if (!p.InRange)
            {
                pendingConnects.Add(p); // CoreBluetooth keeps trying until the peripheral is back
                return;
            }
            pendingConnects.Remove(p);
            p.Connected = true;
            Send(5, p.Info, Success); // PeripheralConnected
        }

        static void Disconnect(SimulatedPeripheral p, bool answer)
        {
            if (p == null) return;
            pendingConnects.Remove(p);
            bool was = p.Connected;
            p.Disconnected();
            if (answer && was) Send(6, p.Info, Success); // PeripheralDisconnected
        }

        static void DiscoverServices(SimulatedPeripheral p)
        {
            if (p == null || !p.Connected) return;
            Send(new object[] { 7, p.Info, Success }.Concat(p.Services.Select(s => s.Info)).ToArray()); // ServicesDiscovered
        }

        static void DiscoverCharacteristics(SimulatedService s)
        {
            if (s == null || !s.Peripheral.Connected) return;
            Send(new object[] { 8, s.Info, Success }.Concat(s.Characteristics.Select(c => c.Info)).ToArray()); // CharacteristicsDiscovered
        }

        static void Read(SimulatedCharacteristic c)
        {
            if (c == null || !c.Service.Peripheral.Connected) return;
            if (c.Value == null) Send(9, c.Info, Error, "2|Reading is not permitted."); // CharacteristicUpdated
            else Send(9, c.Info, Success, Convert.ToBase64String(c.Value()));
        }

        static void Subscribe(SimulatedCharacteristic c)
        {
            if (c == null || !c.Service.Peripheral.Connected) return;
            c.Subscribed = true;
            Send(11, c.Info, Success); // CharacteristicNotificationEnabled
        }

        static void Write(IntPtr peripheral, IntPtr service, IntPtr characteristic, IntPtr data, int length, int withResponse)
        {
            var c = Find(Str(peripheral))?.Characteristic(Str(service), Str(characteristic));
            if (c == null || !c.Service.Peripheral.Connected) return;
            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, length);
            if (withResponse != 0) Send(10, c.Info, Success, 0); // CharacteristicWrote
            if (c.Service.Peripheral.Unresponsive) return;
            var indication = c.Written?.Invoke(bytes);
            if (indication != null) Notify(c, indication);
        }

        static int Retrieve(IntPtr address, IntPtr buffer, int size)
        {
            var p = Find(Str(address));
            if (p == null) return 0;
            var bytes = System.Text.Encoding.UTF8.GetBytes(p.Info + "\0");
            if (bytes.Length > size) return 0;
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            return 1;
        }

        // A notification or indication of the characteristic, if the app subscribed to it.
        public static void Notify(SimulatedCharacteristic c, byte[] value)
        {
            if (c.Subscribed && c.Service.Peripheral.Connected)
                Send(9, c.Info, Success, Convert.ToBase64String(value)); // CharacteristicUpdated
        }

        // Once a second: advertisements while scanning, and the sensors' notifications.
        static void Tick()
        {
            if (!initialized) return;
            Advertise();
            foreach (var c in Peripherals.Where(p => p.Connected).SelectMany(p => p.Services).SelectMany(s => s.Characteristics))
                if (c.Periodic != null && c.Subscribed) Notify(c, c.Periodic());
        }

        // The player's `ble` command: `ble power|cadence|heartrate WATTS|RPM|BPM`, `ble speed KMH`, `ble off`, `ble on`,
        // `ble away NAME` / `ble back NAME` (a sensor out of range and back), `ble mute NAME` / `ble unmute NAME` (a
        // sensor that stops answering its control point and starts again); `ble` alone prints the state.
        public static string Command(string arg)
        {
            var parts = arg.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string what = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
            string value = parts.Length > 1 ? parts[1].Trim() : "";
            double number = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : double.NaN;
            SimulatedPeripheral named = Peripherals.FirstOrDefault(p => value.Length > 0 && p.Name.StartsWith(value, StringComparison.OrdinalIgnoreCase));
            switch (what)
            {
                case "power" when !double.IsNaN(number): Rider.Power = (int)number; break;
                case "cadence" when !double.IsNaN(number): Rider.Cadence = (int)number; break;
                case "heartrate" when !double.IsNaN(number): Rider.HeartRate = (int)number; break;
                case "speed" when !double.IsNaN(number): Rider.SpeedKmh = number; break;
                case "off":
                case "on":
                    SwitchPower(what == "on");
                    break;
                case "away" when named != null:
                    named.InRange = false;
                    if (named.Connected)
                    {
                        named.Disconnected();
                        Send(6, named.Info, Error, "6|The connection has timed out unexpectedly.");
                    }
                    break;
                case "back" when named != null:
                    named.InRange = true;
                    if (pendingConnects.Contains(named)) Connect(named);
                    break;
                case "mute" when named != null: named.Unresponsive = true; break;
                case "unmute" when named != null: named.Unresponsive = false; break;
                case "":
                    break;
                default:
                    return "usage: ble power|cadence|heartrate|speed NUMBER, ble off|on, ble away|back|mute|unmute SENSOR-NAME\n";
            }
            return $"ble {State}, power {Rider.Power} W, cadence {Rider.Cadence} rpm, heart rate {Rider.HeartRate} bpm, speed {Rider.SpeedKmh.ToString(CultureInfo.InvariantCulture)} km/h"
                   + (SimulatedSensors.TrainerControl.TargetPower is short target ? $", trainer target {target} W"
                      : $", trainer grade {(SimulatedSensors.TrainerControl.Grade / 100.0).ToString(CultureInfo.InvariantCulture)} %") + "\n";
        }

        static void SwitchPower(bool on)
        {
            if (PoweredOn == on) return;
            PoweredOn = on;
            if (!on)
            {
                foreach (var p in Peripherals.Where(p => p.Connected)) p.Disconnected(); // CoreBluetooth drops its connections
                pendingConnects.Clear();
            }
            if (initialized) Send(3, State);
        }
    }
}
