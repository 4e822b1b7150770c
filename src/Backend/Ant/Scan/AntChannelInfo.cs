/*
 * Builds the scan-time description of one ANT channel from a single received data page: which
 * attributes and source types it offers, which commands it accepts, and what identifies the
 * hardware. The constructor seeds attributes from the channel's device type, then adds to them
 * from the parsed page, and only then forms the model identification and display name.
 * Manufacturer and model/hardware numbers often arrive on separate pages, so Merge folds an older
 * and a newer instance for the same channel into a fresh one. The merged instance unions the flags
 * and keeps the newest non-null identity values, which lets the identity build up across scans.
 * CreateDeviceInfo passes the accumulated result to AntDeviceInfoHelper.
 */
using System;
using System.Collections.Generic;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ant.BikePower;
using Sydenor.Backend.Device.Ant.BikePower.Ctf;
using Sydenor.Backend.Device.Ant.Cadence;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Ant.Speed;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Scan;
using Sydenor.Backend.Logging;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Scan
{
    public class AntChannelInfo : IAdvertisementInfo
    {
        #region LOG

        private static readonly NLogger _log = PeldaRia.Logging.SydenorLogger.GetLogger();
        /// <summary>
        /// True only when NLog debug is enabled and one of the two adapter debug settings is on;
        /// GetAttributesAndSourceTypes uses it to choose a warning on every occurrence over a
        /// once-per-app warning.
        /// </summary>
        private static bool Debug => _log.IsDebugEnabled && (Settings.AppConfig.DebugDeviceAdapter ||
                                                             Settings.AppConfig.DebugAntAdapter);

        #endregion //LOG

        public AntChannelId ChannelId { get; }
        public string Name { get; private set; }
        public int Rssi { get; }
        public ManufacturerId? Manufacturer { get; private set; }
        public ushort? ModelNumber { get; private set; }
        public byte? HwNumber { get; private set; }
        public ModelIdentification? ModelIdentification { get; private set; }
        public DeviceSourceType SupportedDeviceSourceTypes { get; private set; }
        public CommandType SupportedCommands { get; private set; }

        /// <summary>
        /// A set, so an attribute added both from the device type and from a page, or from both
        /// sides of a merge, is kept once; the field is readonly but its contents are filled during
        /// construction.
        /// </summary>
        public readonly HashSet<SydenorAttribute> SupportedAttributes = new HashSet<SydenorAttribute>();

        public AntChannelInfo(AntChannelId channelId , byte[] data, Rssi? rssi)
        {
            ChannelId = channelId;
            // A missing RSSI is recorded as 0.
            Rssi = rssi?.Value ?? 0;
            // Must run before ParseData: this step assigns SupportedDeviceSourceTypes outright,
            // while ParseData only ORs bits into it, so the reverse order would wipe out
            // page-derived source types.
            AddSupportedAttributesByChannelId();
            ParseData(data);
            // Runs after parsing because the identification needs the manufacturer, model and
            // hardware numbers that ParseData fills in; UpdateName in turn reads that
            // identification.
            SetModelIdentification();
            UpdateName();
        }

        AntChannelInfo(AntChannelInfo oldInfo, AntChannelInfo newInfo)
        {
            // Uses AntChannelId's field-by-field Equals, so two distinct id objects with the same
            // device number, pairing bit, type and transmission type count as equal.
            if (!oldInfo.ChannelId.Equals(newInfo.ChannelId))
            {
                throw new InvalidOperationException(
                    "To be able to merge AntChannelInfo, both object must have same ChannelId property");
            }

            ChannelId = newInfo.ChannelId;
            // Signal strength comes only from the newer sample; the older value is dropped.
            Rssi = newInfo.Rssi;
            // Commands and source types are OR-ed, so a capability seen in either sample is never
            // lost by merging.
            SupportedCommands = oldInfo.SupportedCommands | newInfo.SupportedCommands;
            SupportedDeviceSourceTypes = oldInfo.SupportedDeviceSourceTypes | newInfo.SupportedDeviceSourceTypes;
            // The newer value wins when present; otherwise the older one is kept, so a merge with
            // a page that lacks identity data does not erase it.
            Manufacturer = newInfo.Manufacturer ?? oldInfo.Manufacturer;
            ModelNumber = newInfo.ModelNumber ?? oldInfo.ModelNumber;
            HwNumber = newInfo.HwNumber ?? oldInfo.HwNumber;

            foreach (var attribute in oldInfo.SupportedAttributes)
            {
                SupportedAttributes.Add(attribute);
            }

            foreach (var attribute in newInfo.SupportedAttributes)
            {
                SupportedAttributes.Add(attribute);
            }

            // The identification is not copied; it is rebuilt from the merged numbers. For
            // example, an older sample from a manufacturer page plus a newer one from a
            // product-info page together supply all three values, and the identification appears
            // only now.
            SetModelIdentification();
            UpdateName();
        }

        public override string ToString()
        {
            // Lists the attributes comma-joined, or "None" when there are none, followed by the
            // RSSI; set enumeration order is not fixed.
            return (SupportedAttributes.IsNullOrEmpty() ? "None" : string.Join(",", SupportedAttributes)) +
                   $", rssi: {Rssi}";
        }

        public IAdvertisementInfo Merge(IAdvertisementInfo newInfo)
        {
            // A null argument leaves this instance as the result; a different advertisement type
            // is logged and also leaves it unchanged.
            if (newInfo == null)
            {
                return this;
            }

            if (newInfo is AntChannelInfo newAntInfo)
            {
                // Yields a new object; the private merging constructor only reads both inputs and
                // changes neither.
                return new AntChannelInfo(this, newAntInfo);
            }

            _log.Warn("IAdvertisementInfo bad type, should be AntChannelInfo");
            return this;
        }

        public DeviceInfo CreateDeviceInfo()
        {
            return AntDeviceInfoHelper.CreateFromAdvInfo(this);
        }

        void AddSupportedAttributesByChannelId()
        {
            // For an unrecognized device type the attribute list is null, so no attributes are
            // added and the source types become the enum default.
            var (attributes, deviceSourceTypes) = GetAttributesAndSourceTypes(ChannelId);
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    SupportedAttributes.Add(attribute);
                }
            }

            // Plain assignment, not OR: this is the first writer of the source types in the
            // constructor.
            SupportedDeviceSourceTypes = deviceSourceTypes;
        }

        void SetModelIdentification()
        {
            // All three numbers are required; if any is missing the identification stays null, and
            // UpdateName falls back to the raw manufacturer or "Ant".
            if (Manufacturer != null && ModelNumber != null && HwNumber != null)
            {
                ModelIdentification = new ModelIdentification
                {
                    RawManufacturerId = Manufacturer.Value,
                    RawModelNumber = ModelNumber.Value,
                    RawHwRevision = HwNumber.Value
                };
            }
        }

        void UpdateName()
        {
            var model = ModelIdentification?.Model();
            // Name source order: the identification's manufacturer text, then the raw manufacturer
            // id's string form, then "Ant"; the model may be null and is still passed to
            // ComposeName with the device number.
            var manufacturer = ModelIdentification?.Manufacturer() ?? Manufacturer?.ManufacturerToString() ?? "Ant";
            Name = AntDeviceInfoHelper.ComposeName(model, manufacturer, ChannelId.DeviceNumber);
        }

        static (IEnumerable<SydenorAttribute>, DeviceSourceType) GetAttributesAndSourceTypes(AntChannelId id)
        {
            // Maps the channel's device type to starting attributes and source types; pages parsed
            // later can add to both.
            switch (id.DeviceTypeId)
            {
                case AntDeviceType.BikePower:
                    return (new[] {SydenorAttribute.Power}, DeviceSourceType.CyclingPower);
                case AntDeviceType.FitnessEquipment:
                    // Fitness equipment gets Power and Speed attributes but no source types here;
                    // its source types come from the FE pages handled in ParseData.
                    return (new[] {SydenorAttribute.Power, SydenorAttribute.Speed}, default(DeviceSourceType));
                default:
                    // These device types are compared by raw byte value instead of named enum
                    // cases; each byte selects its own fixed attribute and source-type pair.
                    if ((byte) id.DeviceTypeId == 120)
                    {
                        return (new[] {SydenorAttribute.HeartRate}, DeviceSourceType.HeartRate);
                    }

                    if ((byte) id.DeviceTypeId == 121)
                    {
                        return (new[] {SydenorAttribute.Cadence, SydenorAttribute.Speed}, DeviceSourceType.CyclingSpeedToPower | DeviceSourceType.CyclingCadence);
                    }

                    if ((byte) id.DeviceTypeId == 122)
                    {
                        return (new[] {SydenorAttribute.Cadence}, DeviceSourceType.CyclingCadence);
                    }

                    if ((byte) id.DeviceTypeId == 123)
                    {
                        return (new[] {SydenorAttribute.Speed}, DeviceSourceType.CyclingSpeedToPower);
                    }

                    if ((byte) id.DeviceTypeId == 124)
                    {
                        return (new[] {SydenorAttribute.Cadence, SydenorAttribute.Speed}, DeviceSourceType.RunningSpeed | DeviceSourceType.RunningCadence);
                    }

                    // With debug on, every unknown type is warned about; otherwise the warning
                    // goes through OncePerApp keyed on the type, and the null-conditional call
                    // skips logging when that returns null.
                    if (Debug)
                    {
                        _log.Warn($"Unknown ANT device type: {id.DeviceTypeId}");
                    }
                    else
                    {
                        _log.OncePerApp("UnknownAntDeviceType", id.DeviceTypeId)?.Warn(
                            $"Unknown ANT device type: {id.DeviceTypeId}");
                    }

                    return (null, default(DeviceSourceType));
            }
        }

        void ParseData(byte[] data)
        {
            BasePageValue page;
            try
            {
                // Parsing uses the channel's device type to pick the page decoder; only
                // ArgumentException is caught here, so any other exception escapes the
                // constructor.
                page = AntPlusPageFactory.ParsePage(ChannelId.DeviceTypeId, data);
            }
            catch (ArgumentException e)
            {
                // On a parse failure the instance keeps only what the device type gave it. When
                // called from the constructor, Manufacturer is still null at this point, so the
                // once-per-app key effectively varies by message and channel.
                _log.OncePerApp("AntPlusPageFactory", e.Message, ChannelId, Manufacturer)?.Warn(e,
                    $"Device {ChannelId}, {Manufacturer}: {e.Message}, {data.ToHexString()}");
                return;
            }

            // Each recognized page kind adds to the fields; a page of any other kind leaves the
            // instance as the device type set it.
            switch (page)
            {
                case HeartRateManufacturerPageValue manufacturerValue:
                    Manufacturer = manufacturerValue.RawManufacturerId;
                    break;
                case HeartRateProductInfoPageValue productInfoValue:
                    // The product-info model number is narrowed to ushort to fit ModelNumber.
                    ModelNumber = (ushort) productInfoValue.ProductInfo.ModelNumber;
                    HwNumber = productInfoValue.ProductInfo.HwNumber;
                    break;
                case GeneralFeDataPageValue generalFeDataPage:
                    if (generalFeDataPage.HeartRate != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.HeartRate);
                        SupportedDeviceSourceTypes |= DeviceSourceType.HeartRate;
                    }

                    break;
                case BikeTrainerFePageValue bikeTrainerFePageValue:
                    if (bikeTrainerFePageValue.Cadence != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.Cadence);
                        SupportedDeviceSourceTypes |= DeviceSourceType.CyclingCadence;
                    }

                    // FE-C supports power and control, even if some devices do not implement it partially
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower;
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingControllable;
                    break;
                case FeCapabilitiesPageValue feCapabilitiesPageValue:
                    // Each capability flag adds its own command, so a device can report power
                    // targeting, simulation, both or neither.
                    if (feCapabilitiesPageValue.Capabilities.Has(FeCapabilitiesFlags.TargetPowerSupport))
                    {
                        SupportedCommands |= CommandType.SetTargetPower;
                    }

                    if (feCapabilitiesPageValue.Capabilities.Has(FeCapabilitiesFlags.SimulationModeSupport))
                    {
                        SupportedCommands |= CommandType.SetSimParameters;
                    }

                    break;
                case PowerOnlyMainDataPageValue pageValue:
                    if (pageValue.Cadence != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.Cadence);
                        SupportedDeviceSourceTypes |= DeviceSourceType.CyclingCadence;
                    }

                    // Power pages always add the power source type; cadence is added only when the
                    // page carries a cadence value.
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower;
                    break;
                case WheelTorqueMainDataPageValue wheelPageValue:
                    if (wheelPageValue.Cadence != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.Cadence);
                        SupportedDeviceSourceTypes |= DeviceSourceType.CyclingCadence;
                    }

                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower;

                    // This device type support cadence and speed
                    SupportedAttributes.Add(SydenorAttribute.Speed);
                    // Speed is added only as an attribute here, without a speed source type.
                    break;
                case CrankTorqueMainDataPageValue crankTorquePageValue:
                    if (crankTorquePageValue.Cadence != null)
                    {
                        SupportedAttributes.Add(SydenorAttribute.Cadence);
                        SupportedDeviceSourceTypes |= DeviceSourceType.CyclingCadence;
                    }

                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower;
                    break;
                case CtfMainDataPageValue _:
                    // Unlike the other power pages, this one adds cadence without checking for a
                    // value.
                    SupportedAttributes.Add(SydenorAttribute.Cadence);
                    SupportedDeviceSourceTypes |= DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence;
                    break;
                case CadenceManufacturerPageValue cadenceManufacturerPageValue:
                    Manufacturer = cadenceManufacturerPageValue.RawManufacturerId;
                    break;
                case CadenceProductInfoPageValue productInfoPageValue:
                    ModelNumber = (ushort) productInfoPageValue.ProductInfo.ModelNumber;
                    HwNumber = productInfoPageValue.ProductInfo.HwNumber;
                    break;
                case SpeedManufacturerPageValue speedManufacturerPageValue:
                    Manufacturer = speedManufacturerPageValue.RawManufacturerId;
                    break;
                case SpeedProductInfoPageValue productInfoPageValue:
                    ModelNumber = (ushort) productInfoPageValue.ProductInfo.ModelNumber;
                    HwNumber = productInfoPageValue.ProductInfo.HwNumber;
                    break;
                // This page carries all three identity numbers at once, so one such page is enough
                // for SetModelIdentification to succeed.
                case ManufacturerIdentificationPageValue value:
                    Manufacturer = value.RawManufacturerId;
                    ModelNumber = value.RawModelNumber;
                    HwNumber = value.RawHwRevision;
                    break;
            }
        }
    }
}
