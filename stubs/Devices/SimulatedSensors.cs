// Stand-in for the rider's Bluetooth LE sensors: a smart trainer (Fitness Machine Service with its control point and
// status, Cycling Power), a heart-rate strap, a speed and cadence sensor and a running footpod, each with Device
// Information and Battery. Their notification bytes are computed from the rider's values (Rider), which the player's
// `ble` commands set; the trainer applies the target power or simulation parameters written to its control point.
using System;
using System.Collections.Generic;
using System.IO;

namespace Sydenor.Devices
{
    // The rider's values, as the sensors measure them.
    public static class Rider
    {
        public static int Power { get; set; }
        public static int Cadence { get; set; }
        public static int HeartRate { get; set; } = 70;
        public static double SpeedKmh { get; set; }
        public static double Seconds => BlePlugin.Clock.Elapsed.TotalSeconds;
    }

    public static class SimulatedSensors
    {
        public const double WheelCircumference = 2.096; // m, 700x23C

        public static List<SimulatedPeripheral> Create() => new List<SimulatedPeripheral>
        {
            Trainer(), HeartRateStrap(), SpeedCadenceSensor(), Footpod()
        };

        // The trainer in ERG mode holds the target power that the app wrote; in simulation mode it reports the rider's.
        public sealed class TrainerState
        {
            public short? TargetPower;
            public short Grade, Wind;
            public byte Crr, Cw;
        }

        public static readonly TrainerState TrainerControl = new TrainerState();

        static int TrainerPower => TrainerControl.TargetPower.HasValue && Rider.Cadence > 0 ? TrainerControl.TargetPower.Value : Rider.Power;

        static SimulatedPeripheral Trainer()
        {
            var state = TrainerControl;
            var crank = new RevolutionCounter();
            SimulatedCharacteristic status = new SimulatedCharacteristic(0x2ADA, SimulatedCharacteristic.Notify);
            var controlPoint = new SimulatedCharacteristic(0x2AD9, SimulatedCharacteristic.Write | SimulatedCharacteristic.Indicate);
            controlPoint.Written = data =>
            {
                // A real FTMS trainer answers control point writes with result 0x05 (control not
                // permitted) until the app has written request control (0x00). This stub accepts
                // every op code in any order, and 0x00 changes nothing.
                byte op = data[0];
                byte result = 0x01; // success
                switch (op)
                {
                    case 0x00: // request control
                    // Start, stop, pause and reset change only TargetPower here, and they send no
                    // notification on the status characteristic. A real FTMS trainer also starts
                    // or stops the workout and reports reset, start and stop through its machine
                    // status notifications.
                    case 0x07: // start or resume
                    case 0x08: // stop or pause
                        break;
                    case 0x01: // reset
                        state.TargetPower = null;
                        break;
                    case 0x05 when data.Length >= 3: // set target power
                        state.TargetPower = BitConverter.ToInt16(data, 1);
                        BlePlugin.Notify(status, Bytes(w => { w.Write((byte)0x08); w.Write(state.TargetPower.Value); }));
                        break;
                    case 0x11 when data.Length >= 7: // set indoor bike simulation parameters
                        state.TargetPower = null;
                        state.Wind = BitConverter.ToInt16(data, 1);
                        state.Grade = BitConverter.ToInt16(data, 3);
                        state.Crr = data[5];
                        state.Cw = data[6];
                        BlePlugin.Notify(status, Bytes(w => { w.Write((byte)0x12); w.Write(data, 1, 6); }));
                        break;
                    // A set target power shorter than 3 bytes, or simulation parameters shorter
                    // than 7, fall through to here and get 0x02 (op code not supported). FTMS
                    // answers a malformed parameter with 0x03 (invalid parameter).
                    default:
                        result = 0x02; // op code not supported
                        break;
                }
                return new byte[] { 0x80, op, result };
            };
            return new SimulatedPeripheral("Smart Trainer 4217", new Guid("5A1D0C4E-93B7-4F21-8E0A-3C6B2D41F701"), -58,
                new SimulatedService(0x1826,
                    new SimulatedCharacteristic(0x2ACC, SimulatedCharacteristic.Read)
                    {
                        // cadence, power; target power, indoor bike simulation
                        Value = () => Bytes(w => { w.Write(0x00004002u); w.Write(0x00002008u); })
                    },
                    new SimulatedCharacteristic(0x2AD2, SimulatedCharacteristic.Notify)
                    {
                        // instantaneous speed (0.01 km/h), cadence (0.5 rpm), power (W)
                        Periodic = () => Bytes(w =>
                        {
                            w.Write((ushort)0x0044);
                            w.Write((ushort)Math.Round(Rider.SpeedKmh * 100));
                            w.Write((ushort)(Rider.Cadence * 2));
                            w.Write((short)TrainerPower);
                        })
                    },
                    controlPoint, status),
                new SimulatedService(0x1818,
                    new SimulatedCharacteristic(0x2A65, SimulatedCharacteristic.Read) { Value = () => Bytes(w => w.Write(0x00000008u)) }, // crank revolution data
                    new SimulatedCharacteristic(0x2A5D, SimulatedCharacteristic.Read) { Value = () => new byte[] { 13 } }, // rear hub
                    new SimulatedCharacteristic(0x2A63, SimulatedCharacteristic.Notify)
                    {
                        Periodic = () => Bytes(w =>
                        {
                            crank.Advance(Rider.Cadence / 60.0);
                            w.Write((ushort)0x0020);
                            w.Write((short)TrainerPower);
                            w.Write((ushort)crank.Count);
                            w.Write(crank.EventTime);
                        })
                    }),
                DeviceInformation("Sydenor Labs", "ST-1", "4217"), Battery(100));
        }

        static SimulatedPeripheral HeartRateStrap() =>
            new SimulatedPeripheral("HRM Strap 3051", new Guid("0B6E8D12-7C44-4A9B-B1F3-6E2A90C53D02"), -66,
                new SimulatedService(0x180D,
                    new SimulatedCharacteristic(0x2A37, SimulatedCharacteristic.Notify)
                    {
                        Periodic = () => new byte[] { 0x00, (byte)Math.Clamp(Rider.HeartRate, 0, 255) }
                    },
                    new SimulatedCharacteristic(0x2A38, SimulatedCharacteristic.Read) { Value = () => new byte[] { 0x01 } }), // chest
                DeviceInformation("Sydenor Labs", "HR-2", "3051"), Battery(87));

        static SimulatedPeripheral SpeedCadenceSensor()
        {
            var wheel = new RevolutionCounter();
            var crank = new RevolutionCounter();
            return new SimulatedPeripheral("Speed Cadence 7730", new Guid("C3F27A90-1D5E-4E86-9A4B-57D0E8B61F03"), -71,
                new SimulatedService(0x1816,
                    new SimulatedCharacteristic(0x2A5C, SimulatedCharacteristic.Read) { Value = () => Bytes(w => w.Write((ushort)0x0003)) },
                    new SimulatedCharacteristic(0x2A5D, SimulatedCharacteristic.Read) { Value = () => new byte[] { 12 } }, // rear wheel
                    new SimulatedCharacteristic(0x2A5B, SimulatedCharacteristic.Notify)
                    {
                        Periodic = () => Bytes(w =>
                        {
                            wheel.Advance(Rider.SpeedKmh / 3.6 / WheelCircumference);
                            crank.Advance(Rider.Cadence / 60.0);
                            w.Write((byte)0x03);
                            w.Write((uint)wheel.Count);
                            w.Write(wheel.EventTime);
                            w.Write((ushort)crank.Count);
                            w.Write(crank.EventTime);
                        })
                    }),
                DeviceInformation("Sydenor Labs", "SC-3", "7730"), Battery(64));
        }

        static SimulatedPeripheral Footpod() =>
            new SimulatedPeripheral("Footpod 1188", new Guid("7E91B4C6-2A03-4D58-8C1E-A4F6093B7D04"), -74,
                new SimulatedService(0x1814,
                    new SimulatedCharacteristic(0x2A54, SimulatedCharacteristic.Read) { Value = () => Bytes(w => w.Write((ushort)0x0000)) },
                    new SimulatedCharacteristic(0x2A53, SimulatedCharacteristic.Notify)
                    {
                        // instantaneous speed (1/256 m/s), cadence (steps/min)
                        Periodic = () => Bytes(w =>
                        {
                            w.Write((byte)0x00);
                            w.Write((ushort)Math.Round(Rider.SpeedKmh / 3.6 * 256));
                            w.Write((byte)Math.Clamp(Rider.Cadence, 0, 255));
                        })
                    }),
                DeviceInformation("Sydenor Labs", "FP-4", "1188"), Battery(92));

        static SimulatedService DeviceInformation(string manufacturer, string model, string serial) =>
            new SimulatedService(0x180A,
                new SimulatedCharacteristic(0x2A29, SimulatedCharacteristic.Read) { Value = () => Gatt.Utf8(manufacturer) },
                new SimulatedCharacteristic(0x2A24, SimulatedCharacteristic.Read) { Value = () => Gatt.Utf8(model) },
                new SimulatedCharacteristic(0x2A25, SimulatedCharacteristic.Read) { Value = () => Gatt.Utf8(serial) },
                new SimulatedCharacteristic(0x2A26, SimulatedCharacteristic.Read) { Value = () => Gatt.Utf8("1.4.2") },
                new SimulatedCharacteristic(0x2A27, SimulatedCharacteristic.Read) { Value = () => Gatt.Utf8("B") },
                new SimulatedCharacteristic(0x2A28, SimulatedCharacteristic.Read) { Value = () => Gatt.Utf8("1.4") });

        static SimulatedService Battery(byte level) =>
            new SimulatedService(0x180F,
                new SimulatedCharacteristic(0x2A19, SimulatedCharacteristic.Read | SimulatedCharacteristic.Notify) { Value = () => new byte[] { level } });

        static byte[] Bytes(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream)) write(writer); // little-endian, as GATT
            return stream.ToArray();
        }

        // Cumulative revolutions and the time of the last one (1/1024 s, rolling over as the 16-bit field does).
        internal sealed class RevolutionCounter
        {
            double revolutions;
            double last = Rider.Seconds;
            double lastEvent;

            public long Count => (long)revolutions;
            public ushort EventTime => (ushort)((long)(lastEvent * 1024) & 0xFFFF);

            public void Advance(double perSecond)
            {
                double now = Rider.Seconds;
                double before = revolutions;
                revolutions += perSecond * (now - last);
                last = now;
                if (Math.Floor(revolutions) > Math.Floor(before) && perSecond > 0)
                    lastEvent = now - (revolutions - Math.Floor(revolutions)) / perSecond;
            }
        }
    }
}
