/*
 * Training along a route trajectory. Besides the main rider, it keeps virtual, network and test
 * riders in id-keyed maps and advances them each update with the training time. Trainer resistance
 * follows the route slope under the main rider. Lap mode is single by default, and switching to
 * multiple laps applies both to riders already present and to riders added later. Split times
 * recorded during a race go into the created activity only when the main rider has reached the
 * finish.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using UnityEngine.Analytics;

namespace Sydenor.Backend.Training
{
    public class RouteTraining : BaseTraining<RouteRider, IRouteRider>
    {
        /// <summary>
        /// Fixed slope sent to the trainer whenever the training isn't running, in place of the
        /// route slope.
        /// </summary>
        private const double PauseTargetSlope = 0.005;
        
        /// <summary>
        /// Number of laps; 1 means single-lap, and newly added riders are switched to lap mode only
        /// when it is above 1.
        /// </summary>
        private int lapCount;
        
        private readonly RouteDetailData routeData;
        private readonly Dictionary<int, VirtualRider> virtualRiders = new Dictionary<int, VirtualRider>();
        private readonly Dictionary<int, NetRider> netRiders = new Dictionary<int, NetRider>();
        /// <summary>
        /// Second index of the same network riders by user id, used to reject a user joining twice;
        /// it must be changed together with netRiders.
        /// </summary>
        private readonly Dictionary<int, NetRider> netRiderByUserId = new Dictionary<int, NetRider>();
        private readonly Dictionary<int, TestRider> testRiders = new Dictionary<int, TestRider>();
        /// <summary>
        /// Split distance mapped to elapsed time; setting the same distance again overwrites the
        /// earlier time.
        /// </summary>
        private readonly Dictionary<double, double> splitResults = new Dictionary<double, double>();

        public RouteTraining(RouteRider rider, RouteDetailData route, bool race) : base(rider)
        {
            routeData = route;

            Race = race;
            
            // start in single lap mode by default
            lapCount = 1;
            
            UnityEngine.Analytics.Analytics.SetUserId(MainRider.Username);
        }

        public bool Race { get; }

        public Trajectory Route => MainRider.Route;

        public int RouteId => routeData.Id;

        public double RealityLevel
        {
            get => MainRider.RealityLevel;
            set => MainRider.RealityLevel = value;
        }

        public IReadOnlyDictionary<int, NetRider> NetRiders => netRiders;

        public IReadOnlyDictionary<int, VirtualRider> VirtualRiders => virtualRiders;

        public void SetSplitResult(double splitDistance, double time)
        { 
            splitResults[splitDistance] = time;
        }

        /// <summary>
        /// Applies to all current riders now; riders added later pick up the same setting through
        /// lapCount in the Add methods.
        /// </summary>
        protected void SetMultiLap(int lapCount)
        {
            this.lapCount = lapCount;
            
            foreach (var rider in AllRiders)
            {
                rider.SetMultiLap(lapCount, routeData.RouteInfo.LapLength);
            }
        }

        public void AddVirtualRider(VirtualRider rider)
        {
            // The id is generated here, so any id already set on the rider is overwritten.
            rider.Id = GenerateRiderId();
            
            if (lapCount > 1)
            {
                rider.SetMultiLap(lapCount, routeData.RouteInfo.LapLength);
            }
            
            virtualRiders.Add(rider.Id, rider);
            AddRider(rider);
        }
        
        public void AddTestRider(TestRider rider)
        {
            rider.Id = GenerateRiderId();
            
            if (lapCount > 1)
            {
                rider.SetMultiLap(lapCount, routeData.RouteInfo.LapLength);
            }
            
            testRiders.Add(rider.Id, rider);
            AddRider(rider);
        }

        public void AddNetRider(NetRider rider)
        {
            // A user already present is ignored, so a second NetRider for the same user gets no id
            // and is not added.
            if (netRiderByUserId.ContainsKey(rider.UserId))
            {
                return;
            }
            
            rider.Id = GenerateRiderId();
            
            if (lapCount > 1)
            {
                rider.SetMultiLap(lapCount, routeData.RouteInfo.LapLength);
            }
            
            netRiders.Add(rider.Id, rider);
            netRiderByUserId.Add(rider.UserId, rider);
            AddRider(rider);
        }

        public void RemoveNetRider(NetRider rider)
        {
            // RemoveRider is still called when the rider is not in the network maps.
            if (netRiders.ContainsKey(rider.Id))
            {
                netRiders.Remove(rider.Id);
                netRiderByUserId.Remove(rider.UserId);
            }
            
            RemoveRider(rider.Id);
        }

        protected NetRider GetNetRiderByUserId(int userid)
        {
            return netRiderByUserId.GetValueOrDefault(userid);
        }

        public override ActivityData CreateActivity()
        {
            var activity = base.CreateActivity();
            if (activity == null)
            {
                return null;
            }

            activity.Name = routeData.RouteInfo.Name;
            activity.TrainingType = ActivityTrainingType.Route;
            activity.RouteId = RouteId;
            activity.Climb = MainRider.Climb;
            // The activity counts as a race only in race mode with the main rider at the finish;
            // otherwise it gets no total time or splits.
            activity.Race = Race && MainRider.IsAtFinish;
            
            if (activity.Race)
            {
                activity.TotalTime = Timer.Time;
                // Keys are not sorted here, so the splits follow the dictionary's enumeration
                // order.
                activity.Splits = new List<ActivitySplitData>(splitResults.Keys.Select(x => new ActivitySplitData(x, splitResults[x])));
            }

            return activity;
        }
        
        public override ActivityDataNew CreateActivityNew()
        {
            var activity = base.CreateActivityNew();
            if (activity == null)
            {
                return null;
            }

            // Same route data as CreateActivity, but it sets a record flag in place of the race
            // flag and adds no splits or total time.
            var builder = new ActivityDataBuilder(activity).SetRouteId(RouteId)
                .SetTitle(routeData.RouteInfo.Name)
                .SetTrainingType(ActivityTrainingType.Route)
                .SetRecord(Race && MainRider.IsAtFinish);
            
            builder.SetElevationGain(MainRider.Climb);

            return builder.Build();
        }

        protected override void UpdateRiders()
        {
            base.UpdateRiders();

            // Read once so every rider in this pass is advanced to the same time.
            var trainingTime = Time;
            foreach (var r in virtualRiders.Values)
            {
                r.Update(trainingTime);
            }

            foreach (var r in netRiders.Values)
            {
                // Each network rider first updates its expected data rate against the main rider,
                // then advances.
                r.UpdateExpectedDataRate(MainRider);
                r.Update(trainingTime);
            }
                
            foreach (var r in testRiders.Values)
            {
                r.Update(trainingTime);
            }
        }
        
        protected override bool UpdateResistanceCycling(ResistanceController controller)
        {
            // Slope at the main rider's current distance; only climbs are scaled by RealityLevel,
            // e.g. 0.06 at level 0.5 becomes 0.03, while -0.04 stays -0.04.
            var targetSlope = Route.GetSlope(MainRider.RouteDistance);
            if (targetSlope > 0.0)
            {
                targetSlope *= RealityLevel;
            }
            
            if (IsRunning)
            {
                // Use the main rider's drafting factor as resistance control multiplicator factor
                var draftingFactor = MainRider.DraftingController.FactorForResistanceControl;
                // Without ride reality data the force is not reduced (coefficient 1).
                var forceReduction = MainRider.RideReality?.ForceReductionCoefficient ?? 1;
                return controller.SetTargetSlope(MainRider.PhysicalModel, targetSlope, draftingFactor, forceReduction);
            }
            else
            {
                return controller.SetTargetSlope(MainRider.PhysicalModel, PauseTargetSlope);
            }
        }
    }
}
