/*
 * Tracks a rider's position along a route trajectory and records when they cross the finish.
 * Derived riders call UpdateDistance once per step. It advances RouteDistance by the inherited
 * Speed over the step, caps it at the route length and raises FinishLineCrossed on the step that
 * reaches the end. BackToStart and SetMultiLap change that state between rides. OpposingForce is a
 * small value type that holds three force components and their sum.
 */
using System;
using MPCommon.Messages;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Trajectories;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Route;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Immutable bundle of three force parts; Total is summed once in the constructor, so for
    /// example 10, 5 and 3 give a Total of 18.
    /// </summary>
    public readonly struct OpposingForce
    {
        public OpposingForce(double gravity, double drag, double rr)
        {
            Gravity = gravity;
            Drag = drag;
            RollingResistance = rr;

            Total = gravity + drag + rr;
        }

        public double Total { get; }
        public double Gravity { get; }
        public double Drag { get; }
        public double RollingResistance { get; }
    }

    public abstract class BaseRouteRider : RealRider, IRouteRider
    {
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check even when nothing
        /// has subscribed.
        /// </summary>
        public event Action<IRouteRider> FinishLineCrossed = a => { };

        private int lapCount;
        private double lapLength;

        protected BaseRouteRider(UserData userData, PeldaRia.Trajectories.Trajectory route, SportProfile sport, BikeType bike) : base(userData, sport, bike)
        {
            Route = route;
            AvatarUrl = userData.AvatarUrl;
            JerseyId = userData.JerseyId;
            // Defaults to one lap over the whole route, so LapDistance equals RouteDistance until
            // SetMultiLap is called.
            lapCount = 1;
            lapLength = route.Length;
            // Stays at double.MaxValue until UpdateDistance sees the finish crossed; BackToStart
            // puts it back.
            FinishTime = double.MaxValue;
        }

        public PeldaRia.Trajectories.Trajectory Route { get; }
        public double RouteDistance { get; set; }

        /// <summary>
        /// With more than one lap, the route position is converted with GetLapDistance and
        /// lapLength; otherwise it is returned unchanged.
        /// </summary>
        public double LapDistance => lapCount > 1
            ? RouteDistance.GetLapDistance(lapLength)
            : RouteDistance;

        public int JerseyId { get; }
        public bool IsAtFinish => RouteDistance >= Route.Length;
        public double FinishTime { get; private set; }

        public virtual void BackToStart()
        {
            // Only the route position, speed and finish time are reset; the cumulative Distance
            // keeps its value.
            RouteDistance = 0;
            Speed = 0;
            FinishTime = double.MaxValue;
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }
        
        protected double CalculateCurrentSpeedRunning()
        {
            // Returns the device speed only when a sample exists and passes validation; otherwise
            // 0, so a missing or invalid reading stops the rider.
            var speedSample = deviceSetManager.GetSample(SydenorAttribute.Speed);

            if (speedSample != null && TrainingSampleValidator.IsValid(speedSample))
            {
                return speedSample.Value;
            }

            return 0;
        }

        protected void UpdateDistance(double deltaTrainingTime)
        {
            var previousRouteDistance = RouteDistance;
            
            var distanceInc = Speed * deltaTrainingTime;
                
            Distance += distanceInc;
            RouteDistance += distanceInc;

            // Route length 1000, position 995, speed 10 and step 1 give 1005, which is capped to
            // 1000; Distance itself is not capped.
            RouteDistance = Math.Min(RouteDistance, Route.Length);

            // Because the previous position must be below the end, the event fires only on the
            // crossing step; later steps already start at the route length.
            if (previousRouteDistance < Route.Length && RouteDistance >= Route.Length)
            {
                FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed(this);
            }
        }
        
        protected static bool ShouldUpdateCurrentValues(double deltaTrainingTime)
        {
            // Only steps strictly between 0 and 1 are accepted; zero, negative, or steps of 1 or
            // more are rejected.
            return deltaTrainingTime > 0 && deltaTrainingTime < 1;
        }
    }
}
