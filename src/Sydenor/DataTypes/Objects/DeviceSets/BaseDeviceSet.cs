/*
 * Combines several devices into one sample source by placing each device in one or more
 * source-type slots and passing on their samples. Subclasses decide which slots a device may fill
 * through SetSource, and which slot each attribute belongs to through MapToSampleSourceType.
 * DoSetSource checks the device, releases the wrapper already in that slot, stores the new device
 * and can then fill empty slots. A sample is kept only when it comes from the device in the slot
 * for its attribute and passes validation against the clock. The latest sample per attribute is
 * cached and raised again, and slot changes raise DeviceSetChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AiUnity.NLog.Core;

using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Device.LorvaVo;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;

using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.DeviceSet
{
    public abstract class BaseDeviceSet : ISampleSource, ISourceDevice
    {
        #region Fields

        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// One device may sit in several slots at once, so removal and subscription logic checks
        /// ContainsValue before unsubscribing or subscribing.
        /// </summary>
        private readonly Dictionary<DeviceSourceType, AbstractDevice> sampleSourceMapping =
            new Dictionary<DeviceSourceType, AbstractDevice>();

        /// <summary>
        /// Latest accepted sample per attribute; entries are added by DeviceSampleChanged and
        /// dropped when the slot that supplied them is removed.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();

        private WeakEvent<EventHandler<TrainingSample>> sampleChanged;
        protected WeakEvent<EventHandler<BaseDeviceSet>> deviceSetChanged;

        #endregion Fields

        #region ISourceDevice Members

        public abstract SourceDeviceType Type { get; }

        public abstract bool ReadyForTraining { get; }

        public virtual IEnumerable<BaseDevice> SourceDevices
        {
            // ToList then Distinct collapses a device that appears under several slots into a
            // single entry.
            get { return sampleSourceMapping.Values.SelectMany(s => s.SourceDevices).ToList().Distinct(); }
        }

        public abstract DeviceSourceType SupportedSourceTypes { get; }

        #endregion ISourceDevice Members

        #region ISampleSource Members

        public event EventHandler<TrainingSample> SampleChanged
        {
            add { sampleChanged += value; }
            remove { sampleChanged -= value; }
        }

        public IEnumerable<TrainingSample> CurrentValues
        {
            // Returns an array copy, so callers can enumerate while new samples arrive.
            get { return values.Values.ToArray(); }
        }

        #endregion ISampleSource Members

        /// <summary>
        /// List of attributes supported by current DeviceSet
        /// </summary>
        public IEnumerable<SydenorAttribute> SupportedAttributes
        {
            // A live view of the cached samples' keys, so it holds only attributes for which an
            // accepted sample is currently stored.
            get { return values.Keys; }
        }

        /// <summary>
        /// Indicate whether DeviceSet is able to combine multiple data sources for one attribute
        /// </summary>
        public bool SetMultipleSources { get; internal set; }

        public event EventHandler<BaseDeviceSet> DeviceSetChanged
        {
            add { deviceSetChanged += value; }
            remove { deviceSetChanged -= value; }
        }

        /// <summary>
        /// Indicate whether every source of DeviceSet is set
        /// </summary>
        public abstract bool IsDeviceSetComplete();

        public TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            // Returns the default value when no sample has been accepted for the attribute.
            return values.GetValueOrDefault(attribute);
        }

        /// <summary>
        /// Set "SimulatorPower" to simulator devices when "SimulatorAdapterOn" is set
        /// </summary>
        public void UpdateSimulatorSettings(DeviceSetData deviceSetsData)
        {
            // With the adapter off, devices keep whatever power seed they already have.
            if (!deviceSetsData.SimulatorAdapterOn) return;

            SourceDevices.ForEach(
                    device =>
                    {
                        TrySetSimulatorPowerSeed(device, deviceSetsData.SimulatorPower);
                    });
        }

        public List<AbstractDevice> GetSources()
        {
            return sampleSourceMapping.Values.ToList();
        }

        public AbstractDevice GetSource(DeviceSourceType type)
        {
            return sampleSourceMapping.GetValueOrDefault(type);
        }

        /// <summary>
        /// Sets a device as a source of samples.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="source">The device.</param>
        /// <exception cref="System.ArgumentException">
        /// Type {0} not supported by {1} to be {2}
        /// </exception>
        public abstract void SetSource(DeviceSourceType type, AbstractDevice source);

        /// <summary>
        /// Override this method to set other available sources
        /// </summary>
        protected virtual void SetNullSources(AbstractDevice device)
        {
        }

        /// <summary>
        /// Method sets a device as a source of samples.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        protected void DoSetSource(DeviceSourceType type, AbstractDevice device)
        {
            // A null device passes this check because CanSetAsSource accepts null, and it then
            // clears the slot.
            if (!CanSetAsSource(device, type))
            {
                throw new ArgumentException($"Device {device.GetType().Name} not supported by {GetType().Name} " +
                                            $"to be {type}. Supported: {device.SupportedSourceTypes}, " + // Supported suppose to be 'sensor' types
                                            $"{string.Join(", ", device.SourceDevices.SelectMany(baseDevice => baseDevice.SupportedAttributes).Distinct())}"); // Supported suppose to be 'data' types
            }

            ((GetSource(type) as WrapperDevice))?.Release();

            // Runs after the old wrapper is released, so the replaced wrapper is released before
            // the slot is overwritten.
            SetSourceInternal(device, type);

            // Filling the other empty slots happens only when SetMultipleSources is on and a real
            // device was given.
            if (!CanSetMultipleSources(device)) return;

            device.SourceDevices.ForEach(SetNullSources);
        }

        /// <summary>
        /// Sets a device as a source of samples.
        /// </summary>
        /// <param name="source">The device.</param>
        /// <param name="type">The type if device source.</param>
        protected void SetSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            // Null clears the slot; otherwise any existing occupant is removed first so its cached
            // samples and subscription are dropped before the new device is added.
            if (source == null)
                RemoveSourceInternal(GetSource(type), type);
            else
            {
                if (sampleSourceMapping.ContainsKey(type))
                    RemoveSourceInternal(GetSource(type), type);
                AddSourceInternal(source, type);
            }

            // Raised on every call, including clearing an already empty slot.
            SafeInvoke(deviceSetChanged, this);
        }

        /// <summary>
        /// Kinda hard mapping for differentiating different type of sensors
        /// </summary>
        protected virtual DeviceSourceType MapToSampleSourceType(SydenorAttribute type)
        {
            if (type == SydenorAttribute.HeartRate) return DeviceSourceType.HeartRate;

            return DeviceSourceType.None;
        }

        protected static bool CanSetAsSource(ISourceDevice source, DeviceSourceType sourceType)
        {
            // HasFlag needs every bit of sourceType to be set on the device.
            return source == null || source.SupportedSourceTypes.HasFlag(sourceType);
        }

        protected void TrySetSourceIfNotSetYet(AbstractDevice device, AbstractDevice currentSource, DeviceSourceType type)
        {
            if (currentSource == null && device != null && CanSetAsSource(device, type))
            {
                SetSourceInternal(device, type);
            }
        }

        protected static void SafeInvoke(WeakEvent<EventHandler<BaseDeviceSet>> callback, BaseDeviceSet source)
        {
            // The device set is passed as both sender and event argument.
            callback.SafeInvoke(new object[] { source, source }, log);
        }

        private bool CanSetMultipleSources(AbstractDevice source)
        {
            return SetMultipleSources && source != null;
        }

        private void RemoveSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null) return;

            // Attributes are collected before the slot is removed because a subclass mapping can
            // depend on which slots are filled, and would change once this one is gone.
            var attrs = values.Keys.Where(attribute => MapToSampleSourceType(attribute) == type).ToList();
            // If the slot was not mapped, cached samples are left untouched.
            if (!sampleSourceMapping.Remove(type)) return;

            foreach (var attr in attrs)
            {
                values.Remove(attr);
            }

            // The device still fills another slot, so its SampleChanged subscription must stay.
            if (sampleSourceMapping.ContainsValue(source)) return;

            var sampleSource = source as ISampleSource;
            if (sampleSource != null)
                sampleSource.SampleChanged -= DeviceSampleChanged;
        }

        private void AddSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null) return;

            // Checked before the assignment below, otherwise the device would always look already
            // present and never be subscribed.
            var isSourceNotExist = !sampleSourceMapping.ContainsValue(source);

            sampleSourceMapping[type] = source;

            // Don't subscribe SampleChanged handler again
            if (isSourceNotExist && source is ISampleSource)
            {
                (source as ISampleSource).SampleChanged += DeviceSampleChanged;
            }
        }

        private void DeviceSampleChanged(object sender, TrainingSample sample)
        {
            // Drops samples from devices no longer in the matching slot and samples the validator
            // rejects at the current clock time.
            if (!IsValidSourceForSample((ISampleSource)sender, sample.Type) ||
                !TrainingSampleValidator.IsValid(sample, Clock.Now)) return;

            values[sample.Type] = sample;
            SafeInvoke(sampleChanged, this, sample);
        }

        private bool IsValidSourceForSample(ISampleSource source, SydenorAttribute type)
        {
            var sampleSourceType = MapToSampleSourceType(type);
            // Compares with the slot occupant; an empty slot yields false.
            return sampleSourceMapping.GetValueOrDefault(sampleSourceType)?.Equals(source) ?? false;
        }

        private static void SafeInvoke(WeakEvent<EventHandler<TrainingSample>> callback, BaseDeviceSet source, TrainingSample sample)
        {
            callback.SafeInvoke(new object[] { source, sample }, log);
        }

        /// <summary>
        /// Simulator devices get the seed directly, LorvaVo devices through their own try method,
        /// and other devices are left unchanged.
        /// </summary>
        private static void TrySetSimulatorPowerSeed(ISampleSource device, int powerSeed)
        {
            var simDevice = device as SimulatorDevice;
            if (simDevice != null)
            {
                simDevice.PowerSeed = powerSeed;
                return;
            }

            var technoDevice = device as LorvaVoDevice;
            if (technoDevice != null) technoDevice.TrySetSimulatorPowerSeed(powerSeed);
        }
    }
}
