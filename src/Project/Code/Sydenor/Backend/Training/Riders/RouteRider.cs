/*
 * Moves a live-data rider along a route. Each update reads the slope at the current route distance
 * and computes speed. Cycling speed comes from power through the physics model, with drafting and
 * group-ride force reduction; running speed comes from the running path. The update then advances
 * the route distance and adds the climb covered. Position and elevation for the activity buffers
 * are read from the route at that distance, and real names replace the username only when
 * UseRealName is set.
 */
using UnityEngine;

using PeldaRia.Logging;
using Sydenor.Backend.Training.Drafting;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Trajectories;

namespace Sydenor.Backend.Training.Riders
{
    public sealed class RouteRider : BaseRouteRider
    {
        #region #Debug
        static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
        static bool Debug { get { return log.IsDebugEnabled; } }
        #endregion

        public double RealityLevel { get; set; } = 1;
        public double MaxSlope { get; } = double.NaN;
        public bool UseRealName { get; set; }
        public GroupRideReality RideReality { get; set; }
        public DraftingController DraftingController { get; }
        public double Climb { get; private set; }

        string nameShort;
        string nameLong;

        public override string NameShort
        {
            get
            {
                if (!UseRealName)
                    return base.NameShort;

                // Formatted on first use and cached, so toggling UseRealName later only switches
                // between this cached value and the username.
                return nameShort ?? (nameShort = RiderNameFormatter.FormatName(RiderDisplayStyle.NameShort, Username, Firstname, Lastname));
            }
        }
        public override string NameLong
        {
            get
            {
                if (!UseRealName)
                    return base.NameLong;

                return nameLong ?? (nameLong = RiderNameFormatter.FormatName(RiderDisplayStyle.NameLong, Username, Firstname, Lastname));
            }
        }

        public RouteRider(UserData userData, Trajectory route, SportProfile sport, BikeType bike) : base(userData, route, sport, bike)
        {
            if (sport == SportProfile.Cycling)
            {
                // Only cycling riders get a drafting controller; CalculateCurrentCyclingSpeed,
                // which reads it, runs only for cycling.
                DraftingController = new DraftingController(riderId, PhysicalModel);
            }

            // Adds the route buffers after RealRider has already added the device ones; duplicates
            // are skipped.
            InitializeSamplesBuffers();
        }

        protected override void InitializeSamplesBuffers()
        {
            if (Sport == SportProfile.Cycling)
                AddAttributeBuffer(SydenorAttribute.Power);

            AddAttributeBuffer(SydenorAttribute.Speed);
            AddAttributeBuffer(SydenorAttribute.Distance);
            AddAttributeBuffer(SydenorAttribute.Latitude);
            AddAttributeBuffer(SydenorAttribute.Longitude);
            AddAttributeBuffer(SydenorAttribute.Altitude);
        }

        /// <summary>
        /// Latitude and longitude are the x and y of the route point at RouteDistance. RealityLevel
        /// is NaN when there is no group-ride reality.
        /// </summary>
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Latitude)
                return Route.GetLatLon(RouteDistance).x;
            if (attribute == SydenorAttribute.Longitude)
                return Route.GetLatLon(RouteDistance).y;
            if (attribute == SydenorAttribute.Altitude)
                return Route.GetElevation(RouteDistance);
            if (attribute == SydenorAttribute.RealityLevel)
                return RideReality?.RealityLevel ?? double.NaN;

            return base.GetCurrentValue(attribute);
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

            // Kept so the climb is measured over exactly the distance just covered.
            double lastRouteDistance = RouteDistance;

            UpdateDistance(deltaTrainingTime);

            double deltaClimb = Route.GetClimbBetween(lastRouteDistance, RouteDistance);

            Climb += deltaClimb;
        }

        private double CalculateCurrentCyclingSpeed(double deltaTime, double slope)
        {
            double currentWatt = GetCurrentValue(SydenorAttribute.Power);

            // A missing power reading counts as zero watts instead of passing NaN into the physics
            // model.
            if (double.IsNaN(currentWatt))
                currentWatt = 0.0;

            // Only climbs are scaled: with RealityLevel 0.5 a slope of 6 becomes 3, while a
            // descent of -6 stays -6.
            if (slope > 0.0)
                slope *= RealityLevel;

            // Without a group-ride reality the forces are left unchanged, using a factor of 1.
            double physicalForcesAdjustment = RideReality?.ForceReductionCoefficient ?? 1f;

            return PhysicalModel.CalculateSpeed(Speed, currentWatt, slope, DraftingController.Factor, deltaTime, physicalForcesAdjustment);
        }
    }
}
