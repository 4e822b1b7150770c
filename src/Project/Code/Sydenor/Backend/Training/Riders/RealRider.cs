/*
 * Builds a per-second activity record for a rider driven by live device data. The constructor
 * copies the profile from UserData and creates a buffer for each attribute the current device set
 * supports. Subclasses add their own buffers through InitializeSamplesBuffers and
 * AddAttributeBuffer. Each Update first lets Rider compute deltas and the subclass move the rider.
 * It then adds buffers for newly supported attributes and tops every buffer up to one sample per
 * whole second of training time. Power summaries such as normalized power and training stress are
 * read from the Power buffer and are NaN when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Caliburn.Micro;

using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Extensions;

using Sydenor.Utils;

namespace Sydenor.Backend.Training.Riders
{
    public abstract class RealRider : Rider, IRealRider
    {
        /// <summary>
        /// Id given to a rider built through the public constructor, which passes it to the private
        /// one.
        /// </summary>
        public const int MainRiderId = 1;

        /// <summary>
        /// Set to true once a device with the Simulator interface is seen while GetCurrentValue
        /// reads a device value. Nothing here sets it back to false.
        /// </summary>
        public bool UsedSimulators { get; private set; }
        public string Firstname { get; }
        public string Lastname { get; }
        public double Distance { get; protected set; }
        /// <summary>
        /// These four power summaries, like GetPeakPower, return NaN when no Power buffer exists,
        /// because PowerBuffer would then be null. Training stress and intensity also depend on the
        /// Ftp copied from the user data.
        /// </summary>
        public double NormalizedPower
        {
            get
            {
                if (!SupportAttribute(SydenorAttribute.Power))
                    return Double.NaN;

                return PowerBuffer.GetNormalizedPower();
            }
        }
        public double TrainingStressScore
        {
            get
            {
                if (!SupportAttribute(SydenorAttribute.Power))
                    return Double.NaN;

                return PowerBuffer.GetTrainingStressScore(Ftp);
            }
        }
        public double IntensityFactor
        {
            get
            {
                if (!SupportAttribute(SydenorAttribute.Power))
                    return Double.NaN;

                return PowerBuffer.GetIntesityFactor(Ftp);
            }
        }
        public double Work
        {
            get
            {
                if (!SupportAttribute(SydenorAttribute.Power))
                    return Double.NaN;

                return PowerBuffer.GetWork();
            }
        }
        public override string NameShort => Username;
        public override string NameLong => Username;
        public List<Lap> Laps { get; }
        public Dictionary<SydenorAttribute, ActivityValuesBuffer> SamplesBuffers => samplesBuffers;
        /// <summary>
        /// The cast succeeds because AddAttributeBuffer creates an ActivityPowerBuffer for Power
        /// and for no other attribute.
        /// </summary>
        public ActivityPowerBuffer PowerBuffer => GetSamplesBuffer(SydenorAttribute.Power) as ActivityPowerBuffer;
        public double GetPeakPower(TimeSpan interval)
        {
            if (!SupportAttribute(SydenorAttribute.Power))
                return Double.NaN;

            return PowerBuffer.GetPeakPower(interval);
        }

        protected readonly DeviceSetManager deviceSetManager;
        protected readonly Dictionary<SydenorAttribute, ActivityValuesBuffer> samplesBuffers;

        /// <summary>
        /// The Distance buffer stands in for the sample count because buffers are appended to
        /// together. With no Distance buffer the count is 0.
        /// </summary>
        protected virtual int GetSampleCount()
        {
            if (!samplesBuffers.TryGetValue(SydenorAttribute.Distance, out var samplesBuffer))
                return 0;

            return samplesBuffer.Count;
        }
        protected abstract void InitializeSamplesBuffers();

        /// <summary>
        /// Chains to the private constructor with MainRiderId, so a rider made this way starts with
        /// Id 1.
        /// </summary>
        protected RealRider(UserData userData, SportProfile sport, BikeType bike) : this(MainRiderId, userData, sport, bike)
        { }
        private RealRider(int riderId, UserData userData, SportProfile sport, BikeType bike) : base(userData.Weight, sport, bike)
        {
            this.riderId = riderId;

            UserId = userData.Id;
            Username = userData.Username;
            Firstname = userData.FirstName;
            Lastname = userData.LastName;
            Ftp = userData.Ftp;
            Gender = userData.Gender;
            SkinColor = ColorUtils.FromHex(userData.SkinColor);
            UserColor = ColorUtils.FromHex(userData.JerseyColor);
            AvatarUrl = userData.AvatarUrl;
            CountryCode = userData.CountryCode;
            Team = userData.Team;

            deviceSetManager = IoC.Get<DeviceSetManager>();

            Laps = new List<Lap>();
            samplesBuffers = new Dictionary<SydenorAttribute, ActivityValuesBuffer>();

            // Needs deviceSetManager and samplesBuffers set above. It runs before the subclass
            // constructor calls InitializeSamplesBuffers, and AddAttributeBuffer skips duplicates,
            // so both may name the same attribute.
            CheckAndAddNewAttributesFromDevices();
        }

        /// <summary>
        /// Speed and Distance come from the rider's own state. Any other attribute is the device
        /// set's latest sample, or NaN when there is none or it fails validation.
        /// </summary>
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Speed:
                    return Speed;
                case SydenorAttribute.Distance:
                    return Distance;
            }

            var deviceSet = deviceSetManager.DeviceSet;
            // Checked on every device read, so a simulator connected mid-ride still sets the flag.
            if (Enumerable.Any(deviceSet.SourceDevices, device => device.DeviceInfo.Interface == ConnectionInterface.Simulator))
                UsedSimulators = true;

            TrainingSample trainingSample = deviceSetManager.GetSample(attribute);
            if (trainingSample != null && TrainingSampleValidator.IsValid(trainingSample))
                return trainingSample.Value;

            return Double.NaN;
        }
        /// <summary>
        /// Hook for the values written to the buffers; WorkoutRider overrides it to record its own
        /// speed and distance.
        /// </summary>
        protected virtual double GetCurrentActivityValue(SydenorAttribute attribute)
        {
            return GetCurrentValue(attribute);
        }
        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return samplesBuffers.ContainsKey(attribute);
        }

        public ActivityValuesBuffer GetSamplesBuffer(SydenorAttribute attribute)
        {
            return samplesBuffers.GetValueOrDefault(attribute);
        }

        #region Laps

        /// <summary>
        /// Closes a lap running from the end of the previous lap (or from zero) to the given time
        /// and the current Distance. Example: a first call at time 300 with Distance 2000 gives
        /// "Lap 1" covering 0 to 300 and 0 to 2000. A second call at 600 with 4100 gives "Lap 2"
        /// covering 300 to 600 and 2000 to 4100.
        /// </summary>
        public Lap Lap(double trainingTime)
        {
            double startTime = 0.0;
            double startDistance = 0.0;

            if (Laps.Count > 0)
            {
                Lap lastLap = Laps.Last();
                startTime = lastLap.EndTime;
                startDistance = lastLap.EndDistance;
            }

            double realEndTime = trainingTime;
            double endDistance = Distance;

            Lap lap = new Lap($"Lap {Laps.Count + 1}", startTime, realEndTime, startDistance, endDistance);
            Laps.Add(lap);

            return lap;
        }

        #endregion

        #region Update Values & Samples

        /// <summary>
        /// Appends one live reading to every buffer, so all counts grow by exactly one and stay
        /// aligned.
        /// </summary>
        void AddCurrentValueToBuffers()
        {
            foreach (SydenorAttribute attribute in samplesBuffers.Keys)
            {
                double value = GetCurrentActivityValue(attribute);

                samplesBuffers[attribute].Add(value);
            }
        }
        /// <summary>
        /// Pads the count with placeholder values up to one below the whole seconds elapsed, then
        /// TryAddCurrentValueToBuffers adds the live reading as the last sample. Example: 3 samples
        /// at time 7.4 give a fill target of 6, so three placeholders are added, then one live
        /// value, ending at 7. With 7 samples already stored, nothing is added.
        /// </summary>
        void UpdateSamplesBuffers(double trainingTime)
        {
            int sampleCountToFill = ((int)trainingTime) - 1; // Last added value in TryAddCurrentValueToBuffers()
            for (int i = GetSampleCount(); i < sampleCountToFill; i++)
            {
                AddInvalidValueToBuffers();
            }

            TryAddCurrentValueToBuffers((int)trainingTime);
        }
        /// <summary>
        /// Placeholder for a second with no stored reading. Heart rate, cadence and power become
        /// NaN and speed becomes 0. Every other attribute, such as distance or position, repeats
        /// its current value so the series stays continuous.
        /// </summary>
        void AddInvalidValueToBuffers()
        {
            foreach (SydenorAttribute attribute in samplesBuffers.Keys)
            {
                double value;

                switch (attribute)
                {
                    case SydenorAttribute.HeartRate:
                    case SydenorAttribute.Cadence:
                    case SydenorAttribute.Power:
                        value = Double.NaN;
                        break;
                    case SydenorAttribute.Speed:
                        value = 0.0;
                        break;
                    default:
                        value = GetCurrentActivityValue(attribute);
                        break;
                }

                samplesBuffers[attribute].Add(value);
            }
        }

        /// <summary>
        /// Adds live readings until the count equals the whole seconds given; it adds nothing when
        /// the buffers are already that long.
        /// </summary>
        protected void TryAddCurrentValueToBuffers(int trainingTime)
        {
            for (int i = GetSampleCount(); i < trainingTime; i++)
            {
                AddCurrentValueToBuffers();
            }
        }
        /// <summary>
        /// The order matters: base.Update moves the rider with the new deltas before new buffers
        /// are created and samples are taken, so the recorded values reflect this step.
        /// </summary>
        public override void Update(double trainingTime)
        {
            base.Update(trainingTime);
            
            CheckAndAddNewAttributesFromDevices();
            UpdateSamplesBuffers(trainingTime);
        }
        /// <summary>
        /// Appends one more live sample whatever the count is. WorkoutRider overrides this to fill
        /// only up to the whole second.
        /// </summary>
        public virtual void Finish(double trainingTime)
        {
            AddCurrentValueToBuffers();
        }

        #endregion

        #region Samples Buffer Management

        /// <summary>
        /// Ignores attributes that already have a buffer. The new buffer receives the current
        /// sample count through its constructor. Power gets the ActivityPowerBuffer type that
        /// PowerBuffer casts to.
        /// </summary>
        public void AddAttributeBuffer(SydenorAttribute attribute)
        {
            if (samplesBuffers.ContainsKey(attribute))
                return;

            if (attribute == SydenorAttribute.Power)
            {
                samplesBuffers.Add(attribute, new ActivityPowerBuffer(GetSampleCount()));
                return;
            }

            samplesBuffers.Add(attribute, new ActivityValuesBuffer(GetSampleCount()));
        }

        /// <summary>
        /// Speed is excluded because GetCurrentValue answers it from the rider's own Speed, not
        /// from a device; subclasses add a Speed buffer themselves. This runs on each Update, so
        /// attributes of devices connected mid-ride gain buffers.
        /// </summary>
        void CheckAndAddNewAttributesFromDevices()
        {
            IEnumerable<SydenorAttribute> newAttributes = deviceSetManager
                .DeviceSet
                .SupportedAttributes
                .Where(x => x != SydenorAttribute.Speed && !samplesBuffers.ContainsKey(x));

            foreach (var attribute in newAttributes)
            {
                AddAttributeBuffer(attribute);
            }
        }

        #endregion
    }
}
