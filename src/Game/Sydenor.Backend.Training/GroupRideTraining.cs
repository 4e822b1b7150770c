/*
 * Runs a group ride event and can add a magnet mode for riders other than the leader. In magnet
 * mode the constructor gives the main rider a default ride reality and a reality-level buffer.
 * Start then builds a MagnetRealityCalculator from the event's spline and passes this object as
 * the rider lookup. Each Update first fires TrainingCompleted once when the distance or duration
 * target is met. It then recomputes the ride reality at a throttled rate, and may move the rider
 * to the distance at the calculator's maximum gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Newtonsoft.Json;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils;
using AiUnity.Common.Extensions;

namespace Sydenor.Backend.Training
{
    public class GroupRideTraining : EventTraining, IRouteRiderProvider
    {
        /// <summary>
        /// Minimum Time between magnet recomputations, so the ride reality is refreshed at most
        /// twice per time unit.
        /// </summary>
        private const double RideRealitySamplingGap = 0.5;
        /// <summary>
        /// The main rider's power must be above this for a teleport, so a rider producing 10 or
        /// less is never moved.
        /// </summary>
        private const int TeleportPowerThreshold = 10;

        private MagnetRealityCalculator magnetCalculator;

        private WeakEvent<EventHandler> trainingCompleted;

        /// <summary>
        /// Starts at double.MinValue so the first UpdateMagnet check passes as soon as the ride is
        /// running.
        /// </summary>
        private double lastRideRealityUpdateTimestamp = Double.MinValue;
        /// <summary>
        /// Latches after the first completion so TrainingCompleted fires only once per training.
        /// </summary>
        private bool targetValueReached;
        /// <summary>
        /// Set only in Start, from the comparison of the teleport gap with the calculator's maximum
        /// gap.
        /// </summary>
        private bool useTeleport;

        public GroupRideTraining(RouteRider rider, RouteDetailData route, GroupRideData eventData) : base(rider, route, eventData)
        {
            GroupRide = eventData;
            if (GroupRide.Mode == GroupRideMode.Magnet)
            {
                MainRider.RideReality = GroupRideReality.CreateDefault();
                MainRider.AddAttributeBuffer(SydenorAttribute.RealityLevel);
            }
        }

        /// <summary>
        /// True only for a non-leader magnet ride that has started, is Running and has waited out
        /// the sampling gap.
        /// </summary>
        private bool UpdateMagnet => magnetCalculator != null && State == TrainingState.Running && Time - lastRideRealityUpdateTimestamp > RideRealitySamplingGap;
        /// <summary>
        /// Needs teleport enabled, a current time gap larger than the event's teleport gap, and
        /// power above TeleportPowerThreshold.
        /// </summary>
        private bool UseTeleport => useTeleport && RideReality.TimeGap > GroupRide.MagnetModeTeleportGap && MainRider.GetCurrentValue(SydenorAttribute.Power) > TeleportPowerThreshold;

        public double MaxMagnetTimeGap => magnetCalculator?.MaxMagnetTimeGap ?? 0;

        public event EventHandler TrainingCompleted
        {
            add => trainingCompleted += value;
            remove => trainingCompleted -= value;
        }

        public GroupRideData GroupRide { get; }
        public NetRider Leader => GetNetRiderByUserId(GroupRide.LeaderId);

        /// <summary>
        /// A zero target disables this criterion. For example, DurationSeconds 3600 completes once
        /// EventTime reaches 3600.
        /// </summary>
        private bool DurationCompleted => GroupRide.DurationSeconds != 0 && EventTime >= GroupRide.DurationSeconds;

        private bool DistanceCompleted =>
            GroupRide.DistanceMeters != 0 && MainRider.RouteDistance >= GroupRide.DistanceMeters;

        public bool IsLeader(NetRider rider)
        {
            // A null rider yields false, because Equals receives null.
            return GroupRide.LeaderId.Equals(rider?.UserId);
        }

        public bool LeaderFinished { get; set; }

        public GroupRideReality RideReality => MainRider.RideReality;
        
        /// <summary>
        /// Keeps only net riders listed in RacerIds. ToList makes a snapshot, so later changes to
        /// NetRiders don't affect it.
        /// </summary>
        public IEnumerable<IRouteRider> GroupRiders =>
            NetRiders.Values.Where(r => GroupRide.RacerIds.Contains(r.UserId)).Cast<IRouteRider>().ToList();

        /// <summary>
        /// Unlike the TrainingCompleted trigger in Update, this also counts reaching the route's
        /// finish.
        /// </summary>
        public bool IsCompleted => MainRider.IsAtFinish || DistanceCompleted || DurationCompleted;

        public override void Update()
        {
            base.Update();

            if (!targetValueReached)
            {
                if (DistanceCompleted || DurationCompleted)
                {
                    targetValueReached = true;

                    SafeInvoke(trainingCompleted);
                }
            }

            if (UpdateMagnet)
            {
                // Stamped before the teleport and recompute, so the next sample is measured from
                // this pass.
                lastRideRealityUpdateTimestamp = Time;
                if (UseTeleport)
                {
                    // For example, with a teleport gap of 30 and a maximum magnet gap of 20, a
                    // rider 35 behind at 150 power is placed at the distance matching a 20 gap.
                    var fixedDistance = magnetCalculator.GetDistanceAtGap(magnetCalculator.MaxMagnetTimeGap);
                    // A NaN distance means no position is available, so the rider stays where it
                    // is.
                    if (!double.IsNaN(fixedDistance))
                        MainRider.RouteDistance = fixedDistance;
                }
                MainRider.RideReality = magnetCalculator.ComputeRideReality();
            }
        }

        public override bool Start()
        {
            var started = base.Start();

            if (started && GroupRide.Mode == GroupRideMode.Magnet && 
                MainRider.UserId != GroupRide.LeaderId)
            {
                // The difference between EventTime and Time at the moment of starting, handed to
                // the calculator.
                var distanceToStart = EventTime - Time;
                
                LinearSpline spline;
                // An empty or missing spline uses the calculator's default; otherwise each key and
                // value pair becomes a point.
                if (GroupRide.MagnetModeSpline.IsNullOrEmpty())
                    spline = MagnetRealityCalculator.GetDefaultFrcSpline();
                else
                {
                    spline = new LinearSpline();
                    foreach (var point in GroupRide.MagnetModeSpline)
                        spline.AddPoint(point.Key, point.Value);
                }
                magnetCalculator = new MagnetRealityCalculator(MainRider.UserId, GroupRide.LeaderId,
                    this, distanceToStart, spline);
                
                // Teleport is enabled only when the teleport gap exceeds a positive maximum gap.
                // For example, 30 against 20 enables it, while 20 against 30 or any gap against 0
                // does not.
                useTeleport = GroupRide.MagnetModeTeleportGap > magnetCalculator?.MaxMagnetTimeGap &&
                              magnetCalculator?.MaxMagnetTimeGap > 0;
            }
            
            return started;
        }

        public override ActivityData CreateActivity()
        {
            var activity = base.CreateActivity();
            if (activity == null)
                return null;
            // Group rides are always saved as non-race activities.
            activity.Race = false;
            return activity;
        }

        private void SafeInvoke(WeakEvent<EventHandler> callback)
        {
            // Passes this object as sender and EventArgs.Empty as the argument.
            ExceptionUtils.SafeInvoke(callback, new object[] {this, EventArgs.Empty}, null);
        }

        /// <summary>
        /// Lets the calculator resolve the main rider by its own id and every other id through the
        /// net rider lookup.
        /// </summary>
        IRouteRider IRouteRiderProvider.GetRider(int userId)
        {
            return userId == MainRider.UserId ? MainRider :  GetNetRiderByUserId(userId);
        }
    }
}
