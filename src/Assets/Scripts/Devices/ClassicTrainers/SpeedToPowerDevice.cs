/*
 * Wraps a device that reports speed but not power and adds a derived power reading. Each speed
 * sample is run through the trainer's power curve and published as a power sample with the same
 * timestamp. Every sample from the wrapped device is re-raised from this wrapper, followed by any
 * derived power sample. Power queries are answered from the last derived sample and all other
 * attributes from the wrapped device. The constructor subscribes to the wrapped device and Release
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device.ClassicTrainers
{
    public class SpeedToPowerDevice : SingleDeviceWrapper, ISampleSource, ISourceDevice
    {
        PowerCurve powerCurve;
        static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Last derived power sample. It is null until the first speed sample arrives, so before
        /// then CurrentValue(Power) returns null and CurrentValues contains a null entry.
        /// </summary>
        TrainingSample powerSample;
        
        public event EventHandler<TrainingSample> SampleChanged
        {
            add => sampleChanged += value;
            remove => sampleChanged -= value;
        }
        
        WeakEvent<EventHandler<TrainingSample>> sampleChanged;
        
        public SpeedToPowerDevice(BaseDevice device, TrainerData trainerData): base(device)
        {
            // Either check failing throws ArgumentException: the device must report speed and must
            // not report power itself.
            if (!device.SupportedAttributes.Contains(SydenorAttribute.Speed))
                throw new ArgumentException("Device does not support Speed");
            
            if (device.SupportedAttributes.Contains(SydenorAttribute.Power))
                throw new ArgumentException("Device cannot not support Power");

            InitTrainer(trainerData);
            device.SampleChanged += OnSampleChanged;
        }

        public void InitTrainer(TrainerData trainerData)
        {
            // Can be called again to swap the trainer data; the new curve applies from the next
            // speed sample, and the stored powerSample stays as it is until then.
            ClassicTrainer = trainerData ?? throw new ArgumentNullException("trainerData");
            powerCurve = new PowerCurve(ClassicTrainer.PowerCurve);
        }

        public TrainerData ClassicTrainer { get; private set; }

        /// <summary>
        /// Advertises Power on top of the device's own attributes; Union drops a duplicate.
        /// </summary>
        public IEnumerable<SydenorAttribute> SupportedAttributes =>
            Device.DeviceInfo.SupportedAttributes.Union(new[] { SydenorAttribute.Power });

        public IEnumerable<TrainingSample> CurrentValues
        {
            get
            {
                // If the wrapped device starts reporting power itself, its values are returned and
                // the derived sample is left out. Once returns a logger or null, and the ?. skips
                // the warning when it is null.
                if (Device.CurrentValues.Any(sample => sample.Type == SydenorAttribute.Power))
                {
                    log.Once("SpeedDeviceContainsPower")?.Warn($"SpeedDeviceContainsPower: {DeviceInfo}");
                    return Device.CurrentValues;
                }

                return Device.CurrentValues.Append(powerSample);
            }
        }

        public TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            return attribute == SydenorAttribute.Power ? powerSample : Device.CurrentValue(attribute);
        }

        public override SourceDeviceType Type => SourceDeviceType.ClassicTrainer;

        void OnSampleChanged(object sender, TrainingSample sample)
        {
            // The original sample is forwarded first for every attribute, so subscribers see a
            // speed sample before the power derived from it.
            sampleChanged?.Call(this, sample);

            if (sample.Type != SydenorAttribute.Speed)
                return;
            
            // Example: a speed sample stamped t becomes a Power sample valued
            // powerCurve.GetPower(speed) and also stamped t, replacing the previous one.
            powerSample = new TrainingSample(SydenorAttribute.Power, powerCurve.GetPower(sample.Value), sample.Timestamp);
            sampleChanged?.Call(this, powerSample);
        }
        
        protected internal override void Release()
        {
            // Unsubscribing here stops the wrapped device's event from keeping this wrapper
            // reachable and calling it.
            base.Release();
            
            Device.SampleChanged -= OnSampleChanged;
        }
    }
}
