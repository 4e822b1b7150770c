/*
 * Cycling device set with slots for power (direct, or derived from speed), heart rate, cadence and
 * resistance control, plus classic trainer, tire size and bike type settings. SetSource wraps a
 * speed-only device in a SpeedToPowerDevice that uses the current ClassicTrainer, and a
 * controllable device in a ResistanceController, before handing it to DoSetSource.
 * MapToSampleSourceType routes each cycling attribute to its slot, which decides whose samples are
 * accepted. The settings properties raise DeviceSetChanged only when the value actually changes.
 */
using System;
using System.Linq;

using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Device.TireSize;

namespace Sydenor.Backend.DeviceSet {
    public class BikeDeviceSet : BaseDeviceSet, IDataSerializable<BikeDeviceSetData> {
        private Sydenor.Backend.Device.Trainers.TrainerData classicTrainer;
        private TireSize tireSize;
        private BikeType bikeType;

        public override SourceDeviceType Type => SourceDeviceType.BikeDeviceSet;

        public BikeDeviceSetData ToData() {
            return BikeDeviceSetData.From(this);
        }

        public BikeDeviceSet() {
        }

        /// <summary>
        /// Only power is needed to train; IsDeviceSetComplete below needs all four slots filled.
        /// </summary>
        public override bool ReadyForTraining => this.PowerSource != null;

        public override bool IsDeviceSetComplete() => PowerSource != null && HeartRateSource != null && CadenceSource != null && ResistanceController != null;

        public bool IsPowerFromSpeed => this.PowerSource?.Type == SourceDeviceType.ClassicTrainer;

        private const DeviceSourceType CyclingDeviceSet = DeviceSourceType.CyclingPower | DeviceSourceType.CyclingSpeedToPower | DeviceSourceType.HeartRate | DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable;

        public override DeviceSourceType SupportedSourceTypes => DeviceSourceType.CyclingPower | DeviceSourceType.CyclingSpeedToPower | DeviceSourceType.HeartRate | DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable;

        /// <summary>
        /// Power data set. Writes either <see cref="DeviceSourceType.CyclingPower"/> or <see cref="DeviceSourceType.CyclingSpeedToPower"/>.
        /// </summary>
        public AbstractDevice PowerSource => GetSource(DeviceSourceType.CyclingPower) ?? GetSource(DeviceSourceType.CyclingSpeedToPower);

        /// <summary>
        /// Heart rate data source.
        /// </summary>
        public AbstractDevice HeartRateSource => GetSource(DeviceSourceType.HeartRate);

        /// <summary>
        /// Cadence sensor.
        /// </summary>
        public AbstractDevice CadenceSource => GetSource(DeviceSourceType.CyclingCadence);

        /// <summary>
        /// Resistance controller, the <see cref="DeviceSourceType.CyclingControllable"/> source.
        /// </summary>
        public ResistanceController ResistanceController => GetSource(DeviceSourceType.CyclingControllable) as ResistanceController;

        /// <summary>
        /// Classic trainer used to compute power from speed
        /// </summary>
        /// <exception cref="ArgumentException">Supplied parameter is null</exception>
        public Sydenor.Backend.Device.Trainers.TrainerData ClassicTrainer {
            get => classicTrainer;
            internal set {
                // Equality is by TrainerId, so setting null while none is set returns quietly
                // instead of throwing, and a different object with the same id is ignored.
                if (classicTrainer?.TrainerId == value?.TrainerId)
                    return;

                classicTrainer = value ?? throw new ArgumentException("Unable to set ClassicTrainer to null value");
                SafeInvoke(deviceSetChanged, this);
            }
        }

        public TireSize TireSize {
            get { return tireSize; }

            internal set {
                // Names are compared case-insensitively; as with ClassicTrainer, null on an unset
                // value returns without throwing.
                if (string.Equals(tireSize?.Name, value?.Name, StringComparison.OrdinalIgnoreCase))
                    return;

                tireSize = value ?? throw new ArgumentException("Unable to set TireSize to null value");
                SafeInvoke(deviceSetChanged, this);
            }
        }

        public BikeType BikeType {
            get { return bikeType; }
            set {
                if (bikeType == value)
                    return;
                bikeType = value;
                SafeInvoke(deviceSetChanged, this);
            }
        }

        public override void SetSource(DeviceSourceType type, AbstractDevice source) {
            switch (type) {
                case DeviceSourceType.CyclingPower:
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.CyclingCadence:
                    DoSetSource(type, source);
                    break;

                // Null clears the slot, and an already wrapped device is stored as is; any other
                // device falls to the next case to be wrapped.
                case DeviceSourceType.CyclingSpeedToPower when source == null || source is SpeedToPowerDevice:
                    DoSetSource(type, source);
                    break;

                case DeviceSourceType.CyclingSpeedToPower:
                    var baseDevice = source as BaseDevice;
                    // Only a BaseDevice with Speed and without Power is accepted; the wrapper
                    // captures the ClassicTrainer value at this moment.
                    if (baseDevice != null && CheckSetSpeedToPowerSource(baseDevice))
                        DoSetSource(DeviceSourceType.CyclingSpeedToPower, new SpeedToPowerDevice(baseDevice, ClassicTrainer));
                    else
                        throw new ArgumentException($"Type {source.GetType()} not supported by {nameof(BikeDeviceSet)} " +
                                                    $"to be {type}", nameof(source));
                    break;

                case DeviceSourceType.CyclingControllable when source == null:
                    DoSetSource(type, source);
                    break;

                case DeviceSourceType.CyclingControllable:
                    var controllableDevice = source as BaseDevice;
                    // A new ResistanceController wrapper is built on each call, around the
                    // underlying device.
                    if (controllableDevice != null && CanSetAsSource(controllableDevice, DeviceSourceType.CyclingControllable))
                        DoSetSource(DeviceSourceType.CyclingControllable, new ResistanceController(controllableDevice));
                    else
                        throw new ArgumentException($"Type {source.GetType()} not supported by {nameof(BikeDeviceSet)} " +
                                                    $"to be ResistanceController", nameof(source));
                    break;

                default:
                    // Reached for any type outside the five cycling slots, and also for combined
                    // flag values.
                    throw new ArgumentException($"Type {type} not supported by {GetType().FullName}", nameof(type));
            }
        }

        protected override DeviceSourceType MapToSampleSourceType(SydenorAttribute type) {
            switch (type) {
                case SydenorAttribute.Speed:
                    return DeviceSourceType.CyclingSpeedToPower;

                case SydenorAttribute.Cadence:
                    return DeviceSourceType.CyclingCadence;

                case SydenorAttribute.Power:
                    // Power samples belong to the direct power slot when one is set; otherwise
                    // they are accepted from the speed-to-power device.
                    return GetSource(DeviceSourceType.CyclingPower) != null
                      ? DeviceSourceType.CyclingPower
                      : DeviceSourceType.CyclingSpeedToPower;

                case SydenorAttribute.PowerBalance:
                case SydenorAttribute.AveragePower:
                case SydenorAttribute.PowerLeft:
                case SydenorAttribute.PowerRight:
                    return DeviceSourceType.CyclingPower;
            }

            // Attributes not listed fall back to the base mapping, which covers only heart rate.
            return base.MapToSampleSourceType(type);
        }

        /// <summary>
        /// Fills only empty slots. PowerSource also counts the speed-to-power slot, so a device
        /// with power is not added once a speed-based source exists.
        /// </summary>
        protected override void SetNullSources(AbstractDevice device) {
            TrySetSourceIfNotSetYet(device, PowerSource, DeviceSourceType.CyclingPower);
            TrySetControllableIfNotSetYet(device);
            TrySetSourceIfNotSetYet(device, CadenceSource, DeviceSourceType.CyclingCadence);
            TrySetSourceIfNotSetYet(device, HeartRateSource, DeviceSourceType.HeartRate);
        }

        private void TrySetControllableIfNotSetYet(AbstractDevice source) {
            // Errors from building or setting the controller are swallowed, so filling the
            // remaining slots continues.
            try {
                if (ResistanceController == null) {
                    var baseDevice = source as BaseDevice;
                    if (baseDevice != null && CanSetAsSource(baseDevice, DeviceSourceType.CyclingControllable)) {

                        SetSourceInternal(new ResistanceController(baseDevice), DeviceSourceType.CyclingControllable);
                    }
                }
            }
            catch (Exception) {
                // ignored
            }
        }

        /// <summary>
        /// Allow set <see cref="SpeedToPowerDevice"/> as <see cref="DeviceSourceType.CyclingSpeedToPower"/> if source null or
        /// <see cref="SydenorAttribute.Speed"/> available and <see cref="SydenorAttribute.Power"/> not
        /// </summary>
        private static bool CheckSetSpeedToPowerSource(ISampleSource source) {
            // && binds tighter than ||, so null passes alone and any other source must be a
            // BaseDevice with Speed and without Power.
            return source == null || source is BaseDevice && source.SupportedAttributes.Contains(SydenorAttribute.Speed) && !source.SupportedAttributes.Contains(SydenorAttribute.Power);
        }
    }
}
