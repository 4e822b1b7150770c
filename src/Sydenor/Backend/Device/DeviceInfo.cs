/*
 * Describes one device: its interface, address, name, manufacturer, attribute set and source-type
 * flags. Instances are made through the nested builder and convert to the serializable
 * DeviceInfoData. Identity rests on the address alone, so equality and hashing ignore every other
 * field. Merge combines two descriptions of the same device, and the builder's DeviceInfoData
 * constructor restores one from stored data.
 */
using System;
using System.Collections.Generic;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Backtrace.Unity.Json;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine.Serialization;

namespace Sydenor.Backend.Device
{
    public sealed class DeviceInfo : IDataSerializable<DeviceInfoData>
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Never null, because the constructor substitutes an empty set.
        /// </summary>
        private readonly HashSet<SydenorAttribute> supportedAttributes;
        public ConnectionInterface Interface { get; }
        public string Address { get; }
        public string Name { get; }
        public string Manufacturer { get; }

        public IEnumerable<SydenorAttribute> SupportedAttributes => supportedAttributes;

        public DeviceSourceType SupportedSourceTypes { get; private set; }


        private DeviceInfo(ConnectionInterface connectionInterface, string address, string name,
            HashSet<SydenorAttribute> attributes, DeviceSourceType supportedSourceTypes, string manufacturer)
        {
            Interface = connectionInterface;
            Address = address;
            Name = name;
            SupportedSourceTypes = supportedSourceTypes;
            supportedAttributes = attributes ?? new HashSet<SydenorAttribute>();
            Manufacturer = manufacturer;
        }

        /// <summary>
        /// Returns the other argument when one is null; otherwise interface and address must match,
        /// non-empty name and manufacturer from other win, and attributes and source flags are
        /// unioned.
        /// </summary>
        public static DeviceInfo Merge(DeviceInfo current, DeviceInfo other)
        {
            // Null checks
            if (current == null)
            {
                return other;
            }

            if (other == null)
            {
                return current;
            }

            // Consistency check
            if (current.Interface != other.Interface || current.Address != other.Address)
            {
                throw new ArgumentException("Both arguments' Interface and Address must match");
            }

            // The union is done in current's own set, so current also gains other's attributes;
            // the builder then copies the set.
            var attributes = current.supportedAttributes ?? new HashSet<SydenorAttribute>();
            attributes.UnionWith(other.supportedAttributes);

            // e.g. current named A merged with an other that has an empty name keeps A, while an
            // other named B replaces it.
            return new DeviceInfoBuilder(current.Interface, current.Address)
                .Name(other.Name.IsNullOrEmpty() ? current.Name : other.Name)
                .Manufacturer(other.Manufacturer.IsNullOrEmpty() ? current.Manufacturer : other.Manufacturer)
                .AddAttributes(attributes)
                .AddSourceTypes(current.SupportedSourceTypes | other.SupportedSourceTypes)
                .Build();
        }

        /// <summary>
        /// The attribute set is copied into a new list, so the data object does not share it.
        /// </summary>
        public DeviceInfoData ToData()
        {
            return new DeviceInfoData()
            {
                Address = Address,
                Interface = Interface,
                Name = Name,
                Manufacturer = Manufacturer,
                SupportedAttributes = new List<SydenorAttribute>(supportedAttributes),
                SupportedSourceTypes = SupportedSourceTypes
            };
        }

        private bool Equals(DeviceInfo other)
        {
            // Only Address is compared, so the same address on two interfaces counts as equal.
            return Address == other.Address;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((DeviceInfo)obj);
        }

        public override int GetHashCode()
        {
            // Matches Equals by hashing only the address; a null address hashes to 0.
            return Address?.GetHashCode() ?? 0;
        }

        #region Builder

        /// <summary>
        /// Collects fields step by step, and Build produces the DeviceInfo; each setter returns the
        /// builder for chaining.
        /// </summary>
        public class DeviceInfoBuilder
        {
            private readonly ConnectionInterface cInterface;
            private readonly string address;
            private DeviceSourceType sourceTypes;
            private string name;
            private string manufacturer;
            private readonly HashSet<SydenorAttribute> attributes = new HashSet<SydenorAttribute>();

            public DeviceInfoBuilder(ConnectionInterface cInterface, string address)
            {
                // Rejects integers cast to the enum that name no member.
                if (!EnumUtils<ConnectionInterface>.IsDefined(cInterface))
                {
                    throw new ArgumentOutOfRangeException(
                        nameof(cInterface), $"Invalid value for connection interface");
                }

                this.cInterface = cInterface;
                // The address is required; the BLE overload passes a null info's null address
                // through, so it throws here too.
                this.address = address ?? throw new ArgumentNullException(nameof(address),
                    "Address can not be null");
            }

            public DeviceInfoBuilder(ConnectionInterface cInterface, BlePeripheralInfo info)
                : this(cInterface, info?.Address)
            {
                Name(info?.Name);
            }

            /// <summary>
            /// The string form of the channel id becomes the address.
            /// </summary>
            public DeviceInfoBuilder(ConnectionInterface cInterface, AntChannelId channelId)
                : this(cInterface, channelId.ToString())
            {
            }

            /// <summary>
            /// The chained constructor runs first and reads data's interface and address, then the
            /// body copies the name, manufacturer, attributes and flags.
            /// </summary>
            public DeviceInfoBuilder(DeviceInfoData data)
                : this(data.Interface, data.Address)
            {
                if (data == null)
                {
                    throw new ArgumentNullException(nameof(data),
                        "Passed DeviceInfoData instance can not be null");
                }

                Name(data.Name);
                Manufacturer(data.Manufacturer);
                AddAttributes(data.SupportedAttributes);
                AddSourceTypes(data.SupportedSourceTypes);
            }

            public DeviceInfoBuilder Name(string name)
            {
                // Invalid XML characters are logged and stripped rather than rejected, so the
                // stored name can differ from the input.
                if (XmlUtils.IsValidXmlString(name))
                {
                    this.name = name;
                }
                else
                {
                    log.Warn($"Device name: {name} contains invalid XML character.");
                    this.name = XmlUtils.RemoveInvalidXmlCharacters(name);
                }

                return this;
            }

            public DeviceInfoBuilder Manufacturer(string manufacturer)
            {
                this.manufacturer = manufacturer;
                return this;
            }

            public DeviceInfoBuilder AddAttributes(params SydenorAttribute[] attr) => AddAttributes((IEnumerable<SydenorAttribute>)attr);

            public DeviceInfoBuilder AddAttributes(IEnumerable<SydenorAttribute> attr)
            {
                // A null sequence adds nothing.
                if (attr == null)
                {
                    return this;
                }

                attributes.UnionWith(attr);

                return this;
            }

            public DeviceInfoBuilder AddSourceTypes(DeviceSourceType type)
            {
                // Flags combine with OR, so adding a flag that is already set changes nothing.
                sourceTypes |= type;
                return this;
            }

            public DeviceInfoBuilder RemoveSourceTypes(DeviceSourceType type)
            {
                // Clears only the given bits and leaves the others as they were.
                sourceTypes &= ~type;
                return this;
            }
            

            public DeviceInfo Build()
            {
                // The attribute set is copied, so later builder calls do not change a DeviceInfo
                // that is already built.
                return new DeviceInfo(cInterface, address, name,
                    new HashSet<SydenorAttribute>(attributes), sourceTypes, manufacturer);
            }
        }

        #endregion
    }

    /// <summary>
    /// Plain field container for storage; DeviceInfoBuilder(DeviceInfoData) turns it back into a
    /// DeviceInfo.
    /// </summary>
    [Serializable]
    public class DeviceInfoData
    {
        public ConnectionInterface Interface;
        public string Address;
        public string Manufacturer;
        public string Name;
        public List<SydenorAttribute> SupportedAttributes;
        public DeviceSourceType SupportedSourceTypes;

        [Obsolete("Do not use, replaced by DeviceSourceType.RunningControllable and DeviceSourceType.CyclingControllable")]
        public bool SupportResistanceControl;
    }
}
