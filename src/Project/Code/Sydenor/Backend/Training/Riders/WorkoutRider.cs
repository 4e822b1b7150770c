/*
 * Runs a structured workout while also moving the rider along a route. The workout type selects a
 * target attribute, whose buffer is recorded along with power, speed and distance; every target
 * attribute reports TargetValue. Each update computes two speeds. The route speed uses the route
 * slope and is floored at MinSpeed while power is above zero. The workout speed uses the workout's
 * own slope with no drafting; it alone drives WorkoutDistance and is what the speed and distance
 * buffers store.
 */
using System;

using PeldaRia.Trajectories;

using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.Training.Riders
{
    public sealed class WorkoutRider : BaseRouteRider
    {
        public WorkoutData Workout { get; }
        public double WorkoutDistance { get; private set; }
        public double TargetValue { get; set; }
        public double TargetValueOrig { get; set; }
        public double WorkoutTime { get; set; }

        readonly SydenorAttribute workoutTargetAttribute;
        double workoutSpeed;

        const double MinSpeed = 2.0;

        public WorkoutRider(UserData userData, WorkoutData workout, Trajectory route, SportProfile sport, BikeType bike) : base(userData, route, sport, bike)
        {
            Workout = workout;

            // Each workout type maps to one target attribute. An unknown type throws, so no rider
            // is built without one.
            switch (Workout.Type)
            {
                case WorkoutType.Power:
                    workoutTargetAttribute = SydenorAttribute.TargetPower;
                    break;
                case WorkoutType.PowerWeight:
                    workoutTargetAttribute = SydenorAttribute.TargetPowerPerKg;
                    break;
                case WorkoutType.FTP:
                    workoutTargetAttribute = SydenorAttribute.TargetFTP;
                    break;
                case WorkoutType.Slope:
                    workoutTargetAttribute = SydenorAttribute.TargetSlope;
                    break;
                default:
                    throw new Exception($"Unknown {nameof(WorkoutType)}: {Workout.Type}");
            }

            InitializeSamplesBuffers();
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.TargetPower:
                case SydenorAttribute.TargetPowerPerKg:
                case SydenorAttribute.TargetFTP:
                case SydenorAttribute.TargetSlope:
                    // Returns TargetValue for whichever target attribute is asked, not only the
                    // workout's own.
                    return TargetValue;
            }

            return base.GetCurrentValue(attribute);
        }
        /// <summary>
        /// The buffers record the workout speed and distance, while GetCurrentValue still returns
        /// the route Speed and RealRider's Distance.
        /// </summary>
        protected override double GetCurrentActivityValue(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Speed:
                    return workoutSpeed;
                case SydenorAttribute.Distance:
                    return WorkoutDistance;
            }

            return base.GetCurrentActivityValue(attribute);
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            if (!ShouldUpdateCurrentValues(deltaTrainingTime))
                return;

            double slope = Route.GetSlope(RouteDistance);

            if (Sport == SportProfile.Cycling)
            {
                Speed = CalculateCurrentCyclingSpeed(deltaTime, slope);
            }
            else if (Sport == SportProfile.Running)
            {

                Speed = CalculateCurrentSpeedRunning();
            }

            // Runs after Speed is updated, so a running rider copies this step's speed into
            // workoutSpeed.
            UpdateWorkoutActivityDataValues(deltaTime, deltaTrainingTime);
            UpdateDistance(deltaTrainingTime);
        }
        private void UpdateWorkoutActivityDataValues(double deltaTime, double deltaTrainingTime)
        {
            // Slope workouts ride on the target slope; every other workout type rides flat.
            double slope = Workout.Type == WorkoutType.Slope ? TargetValue : 0.0;

            if (Sport == SportProfile.Cycling)
            {
                double currentWatt = GetCurrentValue(SydenorAttribute.Power);

                if (double.IsNaN(currentWatt) || currentWatt == 0.0)
                {
                    // You can't pedal on a not started workout
                    workoutSpeed = 0.0;
                }
                else
                {
                    // The physics model continues from the previous workout speed, with drafting 0
                    // and no force adjustment passed.
                    workoutSpeed = PhysicalModel.CalculateSpeed(workoutSpeed, currentWatt, slope, 0.0, deltaTime);
                }
            }
            else if (Sport == SportProfile.Running)
            {
                workoutSpeed = Speed;
            }

            // Integrates over training time: a workout speed of 8 over 0.5 units of training time
            // adds 4.
            WorkoutDistance += workoutSpeed * deltaTrainingTime;
        }

        private double CalculateCurrentCyclingSpeed(double deltaTime, double slope)
        {
            double currentWatt = GetCurrentValue(SydenorAttribute.Power);

            if (double.IsNaN(currentWatt) || currentWatt == 0.0)
            {
                // You can't pedal on a not started workout
                return 0.0;
            }

            // While power is present the route speed never drops below MinSpeed, so a physics
            // result of 1.3 becomes 2.0.
            return Math.Max(PhysicalModel.CalculateSpeed(Speed, currentWatt, slope, 0.0, deltaTime), MinSpeed);
        }

        public override void BackToStart()
        {
            // Only the route position resets; WorkoutDistance and both speeds carry on.
            RouteDistance = 0.0;
        }
        public override void Finish(double trainingTime)
        {
            // Unlike RealRider.Finish, this adds nothing when the buffers already hold one sample
            // per whole second. Example: 120 samples at time 120.8 stay at 120.
            TryAddCurrentValueToBuffers((int)trainingTime);
        }

        protected override void InitializeSamplesBuffers()
        {
            // Power is added for every sport here, unlike RouteRider. The target buffer is the one
            // GetSampleCount reads.
            AddAttributeBuffer(SydenorAttribute.Power);
            AddAttributeBuffer(workoutTargetAttribute);
            AddAttributeBuffer(SydenorAttribute.Speed);
            AddAttributeBuffer(SydenorAttribute.Distance);
        }

        /// <summary>
        /// Counts samples in the target buffer; while that buffer is missing the count is 0.
        /// </summary>
        protected override int GetSampleCount()
        {
            if (!samplesBuffers.TryGetValue(workoutTargetAttribute, out var samplesBuffer))
                return 0;

            return samplesBuffer.Count;
        }
    }
}
