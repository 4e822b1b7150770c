/*
 * Describes one GATT service by its identifier and its non-null peripheral; characteristics reach
 * their peripheral through it.
 */
using System;
using Sydenor.Backend.Device.Ble.Extension;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// GATT service of a peripheral.
    /// </summary>
    public class BleServiceInfo
    {
        public Guid Id { get; }

        public BlePeripheralInfo Peripheral { get; }

        public BleServiceInfo(Guid id, BlePeripheralInfo peripheral)
        {
            Id = id;
            Peripheral = peripheral ?? throw new ArgumentNullException(nameof(peripheral));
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

            // A service equals another only when both its identifier and its peripheral's address
            // match, so the same service UUID on two peripherals gives two distinct services;
            // BleCharacteristicInfo builds its own equality on top of this.
            return obj is BleServiceInfo other && Id == other.Id && Peripheral.Equals(other.Peripheral);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Id.GetHashCode() * 397) ^ Peripheral.GetHashCode();
            }
        }

        public override string ToString()
        {
            return Id.ToLogString();
        }
    }
}
