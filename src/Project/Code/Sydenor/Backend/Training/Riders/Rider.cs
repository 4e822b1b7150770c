/*
 * Holds the state shared by the rider kinds and drives each step. Update measures the wall-clock
 * time since the previous call and the change in training time, stores the new training time, then
 * passes both deltas to the subclass's UpdateCurrentValues. A physics model exists only for
 * cycling. It receives the rider weight, replaced by 75 when that weight is not a positive finite
 * number.
 */
using UnityEngine;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;

using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Riders
{
    public abstract class Rider : IRider
    {
        public const double DefaultWeight = 75.0;
        public const int NetRankInvalid = -1;

        public abstract string NameShort { get; }
        public abstract string NameLong { get; }

        public SportProfile Sport { get; }
        /// <summary>
        /// Unspecified when there is no physics model, which is the case for any sport other than
        /// cycling.
        /// </summary>
        public BikeType BikeType => PhysicalModel?.BikeType ?? BikeType.Unspecified;
        /// <summary>
        /// Stays at NetRankInvalid (-1) until something assigns a rank.
        /// </summary>
        public int NetRank { get; set; } = NetRankInvalid;
        public int Id => riderId;
        public int UserId { get; protected set; }
        public string Username { get; protected set; }
        public UserGender Gender { get; protected set; }
        public double Speed { get; protected set; }
        public double TrainingTime { get; private set; }
        public double StartTimeOffset { get; set; }
        public Color SkinColor { get; protected set; }
        public Color UserColor { get; protected set; }
        public double Ftp { get; protected set; }
        public double Weight
        {
            get { return riderWeight; }
            // A non-positive, NaN or infinite weight is ignored and the previous one kept. A valid
            // weight is also pushed to the physics model.
            protected set
            {
                if (double.IsInfinity(value) || double.IsNaN(value) || value <= 0.0)
                    return;

                riderWeight = ToSafeWeight(value);

                if (PhysicalModel != null)
                    PhysicalModel.RiderWeight = riderWeight;
            }
        }
        public string AvatarUrl { get; protected set; }
        public string CountryCode { get; protected set; }
        public string Team { get; protected set; }
        public RiderPhysics PhysicalModel { get; }

        public abstract bool SupportAttribute(SydenorAttribute attribute);

        public abstract double GetCurrentValue(SydenorAttribute attribute);
        protected abstract void UpdateCurrentValues(double deltaTime, double deltaTrainingTime);

        double lastUpdateTime;
        double riderWeight;
        double deltaUpdateTrainingTime;
        protected int riderId;

        protected Rider(double weight, SportProfile sport, BikeType bikeType)
        {
            Sport = sport;
            riderWeight = weight;

            if (Sport == SportProfile.Cycling)
                PhysicalModel = new RiderPhysics(ToSafeWeight(weight), bikeType);
        }

        public virtual void Update(double trainingTime)
        {
            double currentTime = Clock.Now.TotalSeconds;

            // The first call has no previous time and yields a delta of 0. Example: calls at clock
            // times 10.0 and 10.5 give deltas of 0 and then 0.5.
            double deltaTime = lastUpdateTime > 0.0 ? currentTime - lastUpdateTime : 0.0;
            lastUpdateTime = currentTime;
            // Taken before TrainingTime is overwritten. A repeated training time gives 0, which
            // TestRider treats as no motion.
            deltaUpdateTrainingTime = trainingTime - TrainingTime;
            TrainingTime = trainingTime;

            UpdateCurrentValues(deltaTime, deltaUpdateTrainingTime);
        }

        private static double ToSafeWeight(double weight)
        {
            if (double.IsNaN(weight) || double.IsInfinity(weight) || weight <= 0.0)
                return DefaultWeight;

            return weight;
        }
    }
}
