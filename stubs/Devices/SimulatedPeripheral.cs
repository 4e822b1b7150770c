// Stand-in for the Bluetooth LE sensors that the OSXBLEPlugin stand-in reaches: a peripheral with its GATT services and
// characteristics. A characteristic answers reads from its value, notifies the value of its Notify function once a
// second while subscribed, and hands writes to its Write function, which may indicate a response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Devices
{
    public sealed class SimulatedPeripheral
    {
        public SimulatedPeripheral(string name, Guid address, int rssi, params SimulatedService[] services)
        {
            Name = name;
            Address = address.ToString("D").ToUpperInvariant();
            Rssi = rssi;
            Services = services.ToList();
            foreach (var service in Services)
            {
                service.Peripheral = this;
                foreach (var characteristic in service.Characteristics) characteristic.Service = service;
            }
        }

        public string Name { get; }
        public string Address { get; }
        public int Rssi { get; }
        public List<SimulatedService> Services { get; }
        public bool InRange { get; set; } = true;
        public bool Connected { get; set; }
        // a peripheral that takes writes but never answers them (a stuck firmware)
        public bool Unresponsive { get; set; }

        // The services that the peripheral advertises: all but Device Information and Battery, as sensors do.
        public IEnumerable<Guid> AdvertisedServices =>
            Services.Select(s => s.Id).Where(id => id != Gatt.Uuid(0x180A) && id != Gatt.Uuid(0x180F));

        // the plug-in's form: "${Address}|${Name}"
        public string Info => $"{Address}|{Name}";

        public SimulatedService Service(string id) => Services.FirstOrDefault(s => Gatt.Same(s.Id, id));

        public SimulatedCharacteristic Characteristic(string serviceId, string characteristicId) =>
            Service(serviceId)?.Characteristics.FirstOrDefault(c => Gatt.Same(c.Id, characteristicId));

        public void Disconnected()
        {
            Connected = false;
            foreach (var characteristic in Services.SelectMany(s => s.Characteristics)) characteristic.Subscribed = false;
        }
    }

    public sealed class SimulatedService
    {
        public SimulatedService(ushort id, params SimulatedCharacteristic[] characteristics) : this(Gatt.Uuid(id), characteristics)
        {
        }

        public SimulatedService(Guid id, params SimulatedCharacteristic[] characteristics)
        {
            Id = id;
            Characteristics = characteristics.ToList();
        }

        public Guid Id { get; }
        public SimulatedPeripheral Peripheral { get; internal set; }
        public List<SimulatedCharacteristic> Characteristics { get; }

        // "${Id}|${Peripheral}"
        public string Info => $"{Gatt.String(Id)}|{Peripheral.Info}";
    }

    public sealed class SimulatedCharacteristic
    {
        public const int Read = 2, Write = 8, Notify = 16, Indicate = 32;

        public SimulatedCharacteristic(ushort id, int properties) : this(Gatt.Uuid(id), properties)
        {
        }

        public SimulatedCharacteristic(Guid id, int properties)
        {
            Id = id;
            Properties = properties;
        }

        public Guid Id { get; }
        public int Properties { get; }
        public SimulatedService Service { get; internal set; }
        public bool Subscribed { get; set; }

        // the value that a read returns
        public Func<byte[]> Value { get; set; }
        // the value notified once a second while subscribed (null: none)
        public Func<byte[]> Periodic { get; set; }
        // a write's handling; it returns the indication to send back, or null
        public Func<byte[], byte[]> Written { get; set; }

        // "${Properties}|${Id}|${Service}"
        public string Info => $"{Properties}|{Gatt.String(Id)}|{Service.Info}";
    }

    public static class Gatt
    {
        public static Guid Uuid(ushort shortUuid) => new Guid($"0000{shortUuid:X4}-0000-1000-8000-00805F9B34FB");

        public static string String(Guid id) => id.ToString("D").ToUpperInvariant();

        public static bool Same(Guid id, string other) => Guid.TryParse(other, out var g) && g == id;

        public static byte[] Utf8(string text) => System.Text.Encoding.UTF8.GetBytes(text);
    }
}
