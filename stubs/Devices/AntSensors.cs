// Stand-in for the rider's ANT+ sensors that the ANT_DLL stand-in (AntStick) hears: an FE-C trainer, a heart-rate
// strap, a bike power meter, a speed and cadence sensor and a stride sensor (footpod), each broadcasting the data pages
// of its ANT+ device profile, with the common manufacturer (0x50) and product (0x51) pages interleaved (the strap's
// own pages 2 and 3; the speed and cadence sensor has none). Their values are the rider's (Rider, which the player's
// `ble` commands set, shared with the Bluetooth sensors). A request data page (0x46) is answered by the requested page;
// the FE-C trainer applies the basic resistance, target power, wind, track resistance and user configuration pages
// that the app sends, and reports them in its trainer data (the power held), the command status page (0x47) and the
// control pages read back on request.
using System;
using System.Collections.Generic;
using System.IO;

namespace Sydenor.Devices
{
    public static class AntSensors
    {
        const byte Tacx = 89, Stages = 69; // ANT+ manufacturer ids
        const byte HeartRate = 120, FitnessEquipment = 17, BikePower = 11, SpeedAndCadence = 121, StrideSpeedAndDistance = 124;

        // A sensor: its channel id, the page of each broadcast, and what it does with an acknowledged message.
        public sealed class Sensor
        {
            readonly Queue<byte[]> replies = new Queue<byte[]>();
            int messages;

            public Sensor(string name, ushort deviceNumber, byte deviceType, byte transmissionType, int rssi)
            {
                Name = name;
                DeviceNumber = deviceNumber;
                DeviceType = deviceType;
                TransmissionType = transmissionType;
                Rssi = rssi;
            }

            public string Name { get; }
            public ushort DeviceNumber { get; }
            public byte DeviceType { get; }
            public byte TransmissionType { get; }
            public int Rssi { get; }
            public bool On { get; set; } = true; // switched on and broadcasting

            // the page of the n-th broadcast
            public Func<int, byte[]> Page { get; set; }
            // a page that the sensor gives on request (null: not supported)
            public Func<byte, byte[]> Requested { get; set; }
            // an acknowledged data page other than a request
            public Action<byte[]> Control { get; set; }

            public byte[] NextPage() => replies.Count > 0 ? replies.Dequeue() : Page(messages++);

            public void Acknowledged(byte[] page)
            {
                if (page[0] == 0x46 && page[7] == 0x01) // request data page: the page, as many times as asked
                {
                    var reply = Requested?.Invoke(page[6]);
                    // In ANT+, the top bit of the requested transmission response byte asks for
                    // acknowledged replies, and 0x80 alone means resend until acknowledged. This
                    // stub masks that bit off, so 0x80 gives a single reply, as a count of 0 or 1
                    // does.
                    for (int i = 0; reply != null && i < Math.Max(1, page[5] & 0x7F); i++) replies.Enqueue(reply);
                }
                else Control?.Invoke(page);
            }
        }

        public static readonly SimulatedSensors.TrainerState TrainerControl = new SimulatedSensors.TrainerState();

        public static List<Sensor> Create() => new List<Sensor>
        {
            Trainer(), HeartRateStrap(), PowerMeter(), SpeedCadenceSensor(), StrideSensor()
        };

        // The trainer in ERG mode holds the target power that the app sent; otherwise it reports the rider's.
        static int TrainerPower => TrainerControl.TargetPower.HasValue && Rider.Cadence > 0 ? TrainerControl.TargetPower.Value : Rider.Power;

        static Sensor Trainer()
        {
            var state = TrainerControl;
            var trainer = new Sensor("FE-C trainer", 4217, FitnessEquipment, 0x05, -55);
            byte events = 0;
            int accumulatedPower = 0;
            double distance = 0, last = Rider.Seconds;
            byte lastCommand = 0xFF, sequence = 0xFF, status = 0xFF;
            byte[] lastCommandData = { 0xFF, 0xFF, 0xFF, 0xFF };
            byte basicResistance = 0, windCoefficient = 51, windSpeed = 127, drafting = 100;
            byte[] userConfiguration = { 0x37, 0x20, 0x1C, 0xFF, 0x90, 0x06, 0x00, 0x00 }; // 72 kg, 10 kg bike, 700 mm wheel
            const byte FeState = 0x30; // in use
            Func<byte, byte[]> control = page => page switch
            {
                0x30 => new byte[] { 0x30, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, basicResistance },
                0x31 => Bytes(w => { w.Write(new byte[] { 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }); w.Write((ushort)((state.TargetPower ?? 0) * 4)); }),
                0x32 => new byte[] { 0x32, 0xFF, 0xFF, 0xFF, 0xFF, windCoefficient, windSpeed, drafting },
                0x33 => Bytes(w => { w.Write(new byte[] { 0x33, 0xFF, 0xFF, 0xFF, 0xFF }); w.Write((ushort)(state.Grade + 20000)); w.Write(state.Crr); }),
                0x36 => new byte[] { 0x36, 0xFF, 0xFF, 0xFF, 0xFF, 0xE8, 0x03, 0x07 }, // 1000 N; basic resistance, target power, simulation
                0x37 => (byte[])userConfiguration.Clone(),
                0x47 => new byte[] { 0x47, lastCommand, sequence, status, lastCommandData[0], lastCommandData[1], lastCommandData[2], lastCommandData[3] },
                0x50 => Manufacturer(Tacx, 2800),
                0x51 => Product(4217),
                _ => null
            };
            trainer.Requested = control;
            trainer.Control = page =>
            {
                switch (page[0])
                {
                    case 0x30: // basic resistance (0.5 %)
                        basicResistance = page[7];
                        state.TargetPower = null;
                        break;
                    case 0x31: // target power (0.25 W)
                        state.TargetPower = (short)(BitConverter.ToUInt16(page, 6) / 4);
                        break;
                    case 0x32: // wind resistance
                        windCoefficient = page[5];
                        windSpeed = page[6];
                        drafting = page[7];
                        state.Wind = (short)((page[6] - 127) * 1000 / 3.6); // mm/s, as the Bluetooth trainer keeps it
                        break;
                    case 0x33: // track resistance: grade (0.01 %, offset -200 %), rolling resistance (5e-5)
                        state.TargetPower = null;
                        state.Grade = (short)(BitConverter.ToUInt16(page, 5) - 20000);
                        state.Crr = page[7];
                        break;
                    case 0x37: // user configuration
                        userConfiguration = (byte[])page.Clone();
                        break;
                    default:
                        return;
                }
                lastCommand = page[0];
                sequence++;
                status = 0x00; // pass
                var reported = control(page[0]);
                Array.Copy(reported, 4, lastCommandData, 0, 4);
            };
            trainer.Page = n =>
            {
                double now = Rider.Seconds;
                distance += Rider.SpeedKmh / 3.6 * (now - last);
                last = now;
                if (n % 8 == 7) return control(n % 16 == 7 ? (byte)0x50 : (byte)0x51);
                if (n % 2 == 0) // general FE data: trainer, elapsed time (0.25 s), distance (m), speed (0.001 m/s), no heart rate
                    return Bytes(w =>
                    {
                        w.Write(new byte[] { 0x10, 25, (byte)((long)(now * 4) & 0xFF), (byte)((long)distance & 0xFF) });
                        w.Write((ushort)Math.Round(Rider.SpeedKmh / 3.6 * 1000));
                        w.Write(new byte[] { 0xFF, 0x04 | FeState });
                    });
                // specific trainer data: event count, cadence, accumulated power, instantaneous power (12 bits), state
                int power = Math.Clamp(TrainerPower, 0, 4000);
                events++;
                accumulatedPower = (accumulatedPower + power) & 0xFFFF;
                return Bytes(w =>
                {
                    w.Write(new byte[] { 0x19, events, (byte)Math.Clamp(Rider.Cadence, 0, 254) });
                    w.Write((ushort)accumulatedPower);
                    w.Write((ushort)power);
                    w.Write(FeState);
                });
            };
            return trainer;
        }

        static Sensor HeartRateStrap()
        {
            var strap = new Sensor("Heart-rate strap", 3051, HeartRate, 0x01, -63);
            double lastBeat = Rider.Seconds, previousBeat = lastBeat;
            byte beats = 0;
            strap.Page = n =>
            {
                double now = Rider.Seconds, interval = 60.0 / Math.Max(1, Rider.HeartRate);
                while (Rider.HeartRate > 0 && now - lastBeat >= interval)
                {
                    previousBeat = lastBeat;
                    lastBeat += interval;
                    beats++;
                }
                byte toggle = (byte)((n / 4) % 2 == 0 ? 0x00 : 0x80);
                byte[] page = (n % 16) switch
                {
                    7 => new byte[] { 0x02, Tacx, 0x0B, 0x00 }, // manufacturer, serial number's upper 16 bits
                    15 => new byte[] { 0x03, 0x02, 14, 0x01 }, // hardware version, software version, model number
                    _ => Bytes(w => { w.Write((byte)0x04); w.Write((byte)0xFF); w.Write((ushort)((long)(previousBeat * 1024) & 0xFFFF)); })
                };
                return Bytes(w =>
                {
                    page[0] |= toggle;
                    w.Write(page);
                    w.Write((ushort)((long)(lastBeat * 1024) & 0xFFFF));
                    w.Write(beats);
                    w.Write((byte)Math.Clamp(Rider.HeartRate, 0, 255));
                });
            };
            return strap;
        }

        static Sensor PowerMeter()
        {
            var meter = new Sensor("Power meter", 5120, BikePower, 0x05, -68);
            byte events = 0;
            int accumulatedPower = 0;
            meter.Requested = page => page == 0x50 ? Manufacturer(Stages, 1) : page == 0x51 ? Product(5120) : null;
            meter.Page = n =>
            {
                if (n % 8 == 7) return meter.Requested(n % 16 == 7 ? (byte)0x50 : (byte)0x51);
                // power only: event count, no pedal balance, cadence, accumulated power, instantaneous power
                events++;
                accumulatedPower = (accumulatedPower + Rider.Power) & 0xFFFF;
                return Bytes(w =>
                {
                    w.Write(new byte[] { 0x10, events, 0xFF, (byte)Math.Clamp(Rider.Cadence, 0, 254) });
                    w.Write((ushort)accumulatedPower);
                    w.Write((ushort)Math.Clamp(Rider.Power, 0, 65535));
                });
            };
            return meter;
        }

        static Sensor SpeedCadenceSensor()
        {
            var wheel = new SimulatedSensors.RevolutionCounter();
            var crank = new SimulatedSensors.RevolutionCounter();
            // the combined sensor's one page: crank event time and count, wheel event time and count (1/1024 s)
            return new Sensor("Speed and cadence sensor", 7730, SpeedAndCadence, 0x01, -72)
            {
                Page = n => Bytes(w =>
                {
                    wheel.Advance(Rider.SpeedKmh / 3.6 / SimulatedSensors.WheelCircumference);
                    crank.Advance(Rider.Cadence / 60.0);
                    w.Write(crank.EventTime);
                    w.Write((ushort)crank.Count);
                    w.Write(wheel.EventTime);
                    w.Write((ushort)wheel.Count);
                })
            };
        }

        static Sensor StrideSensor()
        {
            var sensor = new Sensor("Stride sensor", 1188, StrideSpeedAndDistance, 0x05, -75);
            double distance = 0, strides = 0, last = Rider.Seconds;
            sensor.Requested = page => page switch
            {
                0x16 => new byte[] { 0x16, 0xFF, 0x17, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, // time, distance, speed, cadence
                0x50 => Manufacturer(Tacx, 3),
                0x51 => Product(1188),
                _ => null
            };
            sensor.Page = n =>
            {
                double now = Rider.Seconds, speed = Rider.SpeedKmh / 3.6, strideRate = Rider.Cadence / 2.0; // strides/min
                distance += speed * (now - last);
                strides += strideRate / 60 * (now - last);
                last = now;
                if (n % 8 == 7) return sensor.Requested(n % 16 == 7 ? (byte)0x50 : (byte)0x51);
                int speed256 = (int)Math.Round(Math.Min(speed, 15.99) * 256);
                if (n % 2 == 0) // page 1: time (1/200 s), distance (1/16 m), speed (1/256 m/s), strides
                    return new byte[]
                    {
                        0x01, (byte)((long)(now * 200) % 200), (byte)((long)now & 0xFF), (byte)((long)distance & 0xFF),
                        (byte)((((long)(distance * 16) & 0x0F) << 4) | (speed256 >> 8)), (byte)speed256, (byte)((long)strides & 0xFF), 0x00
                    };
                int cadence16 = (int)Math.Round(strideRate * 16);
                // page 2: cadence (1/16 strides/min), speed; status: laced, battery good, OK
                return new byte[]
                {
                    0x02, 0xFF, 0xFF, (byte)(cadence16 >> 4), (byte)(((cadence16 & 0x0F) << 4) | (speed256 >> 8)), (byte)speed256, 0xFF, 0x10
                };
            };
            return sensor;
        }

        // common page 0x50: hardware revision, manufacturer id, model number
        static byte[] Manufacturer(byte manufacturer, ushort model) =>
            Bytes(w => { w.Write(new byte[] { 0x50, 0xFF, 0xFF, 0x02 }); w.Write((ushort)manufacturer); w.Write(model); });

        // common page 0x51: software revision (supplemental none, main 1.4), serial number
        static byte[] Product(uint serial) =>
            Bytes(w => { w.Write(new byte[] { 0x51, 0xFF, 0xFF, 14 }); w.Write(serial); });

        static byte[] Bytes(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream)) write(writer); // little-endian, as ANT+
            return stream.ToArray();
        }
    }
}
