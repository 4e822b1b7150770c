/*
 * Identifies a remote peripheral by a non-null address and keeps an optional display name that
 * derived classes may change.
 */
using System;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// Remote BLE peripheral, identified by its address.
    /// </summary>
    public class BlePeripheralInfo
    {
        public string Address { get; }

        public string Name { get; protected set; }

        public BlePeripheralInfo(string address, string name)
        {
            Address = address ?? throw new ArgumentNullException(nameof(address));
            Name = name;
        }

        public bool MatchAddress(string address)
        {
            return string.Equals(Address, address, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Equality compares addresses with case-sensitive ==, while MatchAddress ignores case,
            // so "aa:bb" matches an info with address "AA:BB" yet two infos with those addresses
            // are not equal; the name plays no part in either.
            return obj is BlePeripheralInfo other && Address == other.Address;
        }

        public override int GetHashCode()
        {
            return Address.GetHashCode();
        }

        public override string ToString()
        {
            // Shows "Name [Address]", or only the address when the name is null or empty.
            return string.IsNullOrEmpty(Name) ? Address : $"{Name} [{Address}]";
        }
    }
}
