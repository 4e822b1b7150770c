/*
 * Measures the time gap between a group-ride rider and the group leader and turns it into a force
 * factor. Each ComputeRideReality call adds the latest route distance and training time of both
 * riders to separate histories. It then treats whichever rider is further along as the front rider
 * and trims the histories. The gap is the rear rider's time minus the time the front rider had at
 * the same distance, interpolated from the front history. That signed gap is looked up in a
 * spline. GetDistanceAtGap reuses the histories as ComputeRideReality last left them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Logging;

namespace Sydenor.Backend.Training.GroupRide
{
    /// <summary>
    /// One history point of route distance and training time; Time is settable because
    /// UpdateGapData shifts older points forward.
    /// </summary>
    internal class GapPair
    {
        public double Dist { get; }
        public double Time { get; set; }

        public GapPair(double dist, double time)
        {
            Dist = dist;
            Time = time;
        }

        public GapPair(IRouteRider rider) : this(rider.RouteDistance, rider.TrainingTime)
        { }

        public override string ToString()
        {
            return $"[{Dist:F0};{Time:F1}]";
        }
    }

    internal static class GapPairExtension
    {
        /// <summary>
        /// These tolerate null, so LastOrDefault on an empty history reads as zero.
        /// </summary>
        public static double DistOrZero(this GapPair pair)
        {
            return pair?.Dist ?? 0;
        }

        public static double TimeOrZero(this GapPair pair)
        {
            return pair?.Time ?? 0;
        }
    }

    public class MagnetRealityCalculator
    {
        private int GrLeaderUserId { get; }
        private int RiderUserId { get; }
        private IRouteRiderProvider RiderProvider { get; }
        public double MaxMagnetTimeGap { get; private set; }

        private readonly List<GapPair> leaderGapData = new List<GapPair>();
        private readonly List<GapPair> riderGapData = new List<GapPair>();
        private readonly LinearSpline forceReductionSpline;

        public MagnetRealityCalculator(int riderId, int grLeaderId, IRouteRiderProvider riderProvider,
            double offset, LinearSpline forceReductionSpline)
        {
            // A rider cannot be magnetised to themselves, so equal ids are rejected before any
            // state is set.
            if (riderId == grLeaderId)
            {
                throw new ArgumentException("riderId must be different from grLeaderId");
            }

            RiderProvider = riderProvider ?? throw new ArgumentNullException(nameof(riderProvider));
            this.forceReductionSpline = forceReductionSpline ?? throw new ArgumentNullException(nameof(forceReductionSpline));

            RiderUserId = riderId;
            GrLeaderUserId = grLeaderId;

            // Both histories are seeded with a point at distance 0 and time minus offset, so
            // neither list starts empty.
            leaderGapData.Add(new GapPair(0, -offset));
            riderGapData.Add(new GapPair(0, -offset));

            // MaxMagnetTimeGap becomes the largest X of the spline; it starts at 0, so a spline
            // with only negative X values leaves it at 0.
            for (var i = 0; i < forceReductionSpline.Count; i++)
            {
                CheckAndSetMaxMagnetTimeGap(forceReductionSpline.XAt(i));
            }
        }

        public GroupRideReality ComputeRideReality()
        {
            var leader = RiderProvider.GetRider(GrLeaderUserId);
            var rider = RiderProvider.GetRider(RiderUserId);

            // Restore LogOnce behaviour when leader network data is ok
            if ((leader as NetRider)?.TimeSinceLastNetworkUpdate > TimeSpan.FromSeconds(5))
            {
                // Use start timestamp as hash for changing the log message
                logRiderNotConnectedHash ??= PeldaRia.Utils.Clocks.Clock.Now.TotalMilliseconds;
                // log.Once stays a one-off for the stored key until the key is cleared below, once
                // leader data is fresh again.
                log.Once(logRiderNotConnectedHash)?.Warn("GroupRide Leader not receiving data");
            }
            else
            {
                logRiderNotConnectedHash = null;
            }

            // Both histories are refreshed before any comparison, so both IsBehindLeader and the
            // gap use this step's positions.
            UpdateGapData(riderGapData, rider);
            UpdateGapData(leaderGapData, leader);

            // While the leader's latest time is not positive, there is no usable leader history,
            // so the result is a zero gap, a factor of 1 and an estimate flag.
            if (leaderGapData.LastOrDefault().TimeOrZero() <= 0)
            {
                return new GroupRideReality(0, 1, true);
            }

            var behindLeader = IsBehindLeader();
            var (front, rear) = GetGapData(behindLeader);
            CleanGapData(front, rear);
            var gap = GetGapToFrontRider(front, rear, out bool estimate);

            // The gap is positive when the leader is ahead and negated when the rider is ahead;
            // with the default spline, a gap of 5 gives 0.8 and a gap of -30 gives 1.3.
            gap *= behindLeader ? 1 : -1;

            var mmForce = forceReductionSpline.Y(gap);

            return new GroupRideReality(gap, mmForce, estimate);
        }

        /// <summary>
        /// Returns the distance the front rider had when it was the given time gap from now. It
        /// returns NaN when the gap, flipped in sign if the rider is ahead, lies outside 0 to the
        /// current gap.
        /// </summary>
        public double GetDistanceAtGap(double gap)
        {
            var behindLeader = IsBehindLeader();
            var (front, rear) = GetGapData(behindLeader);
            var currentGap = GetGapToFrontRider(front, rear, out _);

            if (!VTMath.InBounds(behindLeader ? gap : -gap, 0, currentGap))
            {
                return double.NaN;
            }
            
            double time;

            if (behindLeader)
            {
                // Behind the leader, the target time is the leader's newest time minus the gap.
                time = front.LastOrDefault().TimeOrZero() - gap;
            }
            else
            {
                var data0 = front[0];
                var data1 = front[1];

                // Ahead of the leader, the target time is the rider's own time at the leader's
                // distance, interpolated from its first two points, minus the gap.
                time = VTMath.Lerp(data0.Dist, data0.Time, data1.Dist, data1.Time, rear.LastOrDefault().DistOrZero()) - gap;
            }

            // FindIndex returns -1 when no point is late enough, and the clamp turns that into 1.
            // For points (100,10) and (200,20) with a target time of 15, the index is 1 and the
            // result is 150.
            var index = VTMath.Clamp(
                front.FindIndex(pair => pair.Time >= time),
                1, 
                front.Count - 1);

            var pair0 = front[index - 1];
            var pair1 = front[index];

            return VTMath.Lerp(pair0.Time, pair0.Dist, pair1.Time, pair1.Dist, time);
        }

        public static LinearSpline GetDefaultFrcSpline()
        {
            var spline = new LinearSpline();
            // Factor 1 within ±2 of zero gap. On the negative side it rises to 1.3 at -30 and
            // returns to 1 at -120. On the positive side it falls to 0.1 at 20.
            spline.AddPoint(-120, 1);
            spline.AddPoint(-30, 1.3);
            spline.AddPoint(-5, 1.05); 
            spline.AddPoint(-2,1);
            spline.AddPoint(2, 1);
            spline.AddPoint(5, 0.8);
            spline.AddPoint(10, 0.6);
            spline.AddPoint(20, 0.1);
            return spline;
        }

        private bool IsBehindLeader()
        {
            var leaderDist = leaderGapData.LastOrDefault().DistOrZero();
            var riderDist = riderGapData.LastOrDefault().DistOrZero();

            // Equal distances count as not behind, so the rider is then treated as the front.
            return riderDist < leaderDist;
        }

        private void CheckAndSetMaxMagnetTimeGap(double timeGap)
        {
            if (timeGap > MaxMagnetTimeGap)
            {
                MaxMagnetTimeGap = timeGap;
            }
        }

        /// <summary>
        /// Ignores null riders and network riders that have not yet received runtime data. It also
        /// ignores calls less than 0.1 after the last point.
        /// </summary>
        private static void UpdateGapData(IList<GapPair> data, IRouteRider rider)
        {
            if (rider == null)
            {
                return;
            }

            if ((rider as NetRider)?.ReceivedRuntimeData == false)
            {
                return;
            }

            var pair = data.LastOrDefault();
            var dDist = rider.RouteDistance - pair.DistOrZero();
            var dTime = rider.TrainingTime - pair.TimeOrZero();

            if (dTime < .1)
            {
                return;
            }

            // If distance gained per time exceeds 0.2, a new point is appended and nothing is
            // shifted. Otherwise the last point is overwritten with the current position.
            if (dDist / dTime > .2)
            {
                data.Add(new GapPair(rider));
                return;
            }
            else
            {
                data[data.Count - 1] = new GapPair(rider);
            }

            // After an overwrite, every point except the last two gets the elapsed time added. For
            // example, a last point of (100,50) and a rider at (100.5,55) gives a ratio of 0.1, so
            // the last point is replaced and older points gain 5.
            for (var i = 0; i < data.Count - 2; ++i)
            {
                data[i].Time += dTime;
            }
        }

        private (List<GapPair> front, List<GapPair> rear) GetGapData(bool behindLeader)
        {
            // Whichever rider is further along supplies the front history; the other supplies the
            // rear.
            return behindLeader 
                ? (front: leaderGapData, rear: riderGapData) 
                : (front: riderGapData, rear: leaderGapData);
        }

        private static void CleanGapData(List<GapPair> front, List<GapPair> rear)
        {
            // The rear history is cut to its newest point, since only its current position is
            // compared.
            if (rear.Count > 1)
            {
                rear.RemoveRange(0, rear.Count - 1);
            }

            var rearDist = rear.LastOrDefault().DistOrZero();
            // Front dists 0, 50, 100, 150 with rearDist 120 give FindIndex 3 and i = min(2, 2) =
            // 2, leaving 100 and 150 to bracket 120. If no point is beyond the rear distance,
            // FindIndex gives -1, i becomes -2 and nothing is removed.
            var i = Math.Min(front.FindIndex(pair => pair.Dist > rearDist) - 1, front.Count - 2);

            if (i < 1)
            {
                return;
            }

            front.RemoveRange(0, i);
        }

        private static double GetGapToFrontRider(IReadOnlyList<GapPair> front, IReadOnlyList<GapPair> rear, out bool estimate)
        {
            estimate = true;

            // Without a rear point or two front points, the gap is 0 and flagged as an estimate.
            if (rear.Count < 1)
            {
                return 0;
            }

            if (front.Count < 2)
            {
                return 0;
            }

            return ComputeGap(front[0], front[1], rear[0], out estimate);
        }

        private static readonly NLogger log = SydenorLogger.GetLogger();
        private object logRiderNotConnectedHash;

        /// <summary>
        /// Leader (100,10),(200,20) and follower (150,20) interpolate a leader time of 15 at
        /// distance 150, so the gap is 5. The result is flagged as an estimate when the two leader
        /// points are more than 10 apart in distance.
        /// </summary>
        private static double ComputeGap(GapPair leaderData0, GapPair leaderData1, GapPair followerData, out bool estimate)
        {
            var followerDataEstimate = VTMath.Lerp(
                leaderData0.Dist, leaderData0.Time,
                leaderData1.Dist, leaderData1.Time,
                followerData.Dist
            );

            estimate = leaderData1.Dist - leaderData0.Dist > 10;

            return followerData.Time - followerDataEstimate;
        }
    }
}
