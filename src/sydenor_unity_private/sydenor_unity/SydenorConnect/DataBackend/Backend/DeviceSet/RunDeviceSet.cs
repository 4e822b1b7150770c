/*
 * Models a running device set whose slots are heart rate, running speed and running cadence, and
 * which can produce a serializable snapshot of itself. SetSource stores a device only in one of
 * those three slots and throws for any other type. Attribute lookups are translated to the running
 * source types before they reach the base set. SetNullSources offers a device to each slot, and
 * RunDeviceSetData.From copies the set's devices and each slot's source data into plain fields.
 */
using System;
using fastJSON;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;

namespace Sydenor.Backend.DeviceSet
{
    public class RunDeviceSet : BaseDeviceSet, IDataSerializable<RunDeviceSetData>
    {
        /// <summary>
        /// These three flags combined are what SupportedSourceTypes reports; RunningPower and
        /// RunningControllable are not among them.
        /// </summary>
        private const DeviceSourceType RunningDeviceSet = DeviceSourceType.HeartRate | DeviceSourceType.RunningSpeed | DeviceSourceType.RunningCadence;

        public override SourceDeviceType Type => SourceDeviceType.RunDeviceSet;

        public RunDeviceSetData ToData() => RunDeviceSetData.From(this);

        /// <summary>
        /// Returns <c>true</c> when is ready for running.
        /// </summary>
        public override bool ReadyForTraining => SpeedSource != null;

        public override DeviceSourceType SupportedSourceTypes => RunningDeviceSet;

        #region Sources manipulation

        public override void SetSource(DeviceSourceType type, AbstractDevice source)
        {
            // The switch matches exact values, so a combined flag such as HeartRate | RunningSpeed
            // reaches default and throws instead of setting two slots.
            switch (type)
            {
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.RunningSpeed:
                case DeviceSourceType.RunningCadence:
                    DoSetSource(type, source);
                    break;
                // Running power and controllable slots are known types, but they throw here, so
                // they can never hold a device.
                case DeviceSourceType.RunningPower:
                case DeviceSourceType.RunningControllable:
                    throw new ArgumentException($"Unable to create {type}, not supported yet");

                default:
                    throw new ArgumentException($@"Type {type} not supported by {GetType().FullName}", nameof(type));
            }
        }

        public override bool IsDeviceSetComplete()
        {
            // All three slots must be filled, while ReadyForTraining needs only the speed slot.
            return HeartRateSource != null && CadenceSource != null && SpeedSource != null;
        }

        #endregion

        #region Specific sources

        public AbstractDevice SpeedSource => GetSource(DeviceSourceType.RunningSpeed);

        public AbstractDevice HeartRateSource => GetSource(DeviceSourceType.HeartRate);

        public AbstractDevice CadenceSource => GetSource(DeviceSourceType.RunningCadence);

        #endregion

        #region overrides

        protected override DeviceSourceType MapToSampleSourceType(SydenorAttribute type)
        {
            switch (type)
            {
                // Generic speed, cadence and power are redirected to their running variants; any
                // other attribute falls to the base mapping, and a mapped RunningPower has no slot
                // that SetSource accepts.
                case SydenorAttribute.Speed:
                    return DeviceSourceType.RunningSpeed;
                case SydenorAttribute.Cadence:
                    return DeviceSourceType.RunningCadence;
                case SydenorAttribute.Power:
                    return DeviceSourceType.RunningPower;
                default:
                    return base.MapToSampleSourceType(type);
            }
        }

        protected override void SetNullSources(AbstractDevice device)
        {
            // The device is offered to the speed, cadence and heart rate slots in that order, and
            // each call also gets the slot's current source.
            TrySetSourceIfNotSetYet(device, SpeedSource, DeviceSourceType.RunningSpeed);
            TrySetSourceIfNotSetYet(device, CadenceSource, DeviceSourceType.RunningCadence);
            TrySetSourceIfNotSetYet(device, HeartRateSource, DeviceSourceType.HeartRate);
        }
        #endregion
    }

    [Serializable]
    public class RunDeviceSetData : SourceDeviceData
    {
        public SourceDeviceData SpeedSource;
        public SourceDeviceData HeartRateSource;
        public SourceDeviceData CadenceSource;

        public RunDeviceSetData()
        {
            // Setting Type here means a new instance is tagged as a run set even before any fields
            // are copied in.
            Type = SourceDeviceType.RunDeviceSet;
        }

        public static RunDeviceSetData From(RunDeviceSet source)
        {
            // An empty slot becomes a null field through ?., so a partly filled set still
            // serializes.
            return new RunDeviceSetData
            {
                Devices = source.SourceDevicesData(),
                Type = source.Type,
                SpeedSource = source.SpeedSource?.ToData(),
                HeartRateSource = source.HeartRateSource?.ToData(),
                CadenceSource = source.CadenceSource?.ToData()
            };
        }
    }
}
