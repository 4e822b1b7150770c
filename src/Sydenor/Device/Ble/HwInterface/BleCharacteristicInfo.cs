/*
 * Describes one GATT characteristic by its identifier, its owning service and its properties, and
 * reaches the peripheral through the service, so the chain from characteristic to peripheral has
 * no null link once constructed.
 */
using System;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// GATT characteristic of a service.
    /// </summary>
    public class BleCharacteristicInfo
    {
        public Guid Id { get; }

        public BleServiceInfo Service { get; }

        public BlePeripheralInfo Peripheral => Service.Peripheral;

        public BleCharacteristicProperties Properties { get; }

        public BleCharacteristicInfo(Guid id, BleServiceInfo service, BleCharacteristicProperties properties)
        {
            Id = id;
            Service = service ?? throw new ArgumentNullException(nameof(service));
            Properties = properties;
        }

        public bool MatchGuid(Guid id)
        {
            return Id == id;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Equal only when both the identifier and the service match, so the same
            // characteristic UUID under two services, or under two peripherals, gives two distinct
            // entries in a set or dictionary.
            return obj is BleCharacteristicInfo other && Id == other.Id && Service.Equals(other.Service);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Id.GetHashCode() * 397) ^ Service.GetHashCode();
            }
        }

        public override string ToString()
        {
            return Id.ToLogString();
        }
    }
}
