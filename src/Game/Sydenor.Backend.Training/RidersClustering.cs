/*
 * Groups riders, ordered by descending RouteDistance, into clusters using divisive recursion.
 * Cluster filters out excluded ids, then ClusterRecursive splits a range at its largest gap
 * between neighbours when that gap or the range's span is too large. After a split, the two
 * clusters that meet at the split point are merged again if their centres are closer than
 * maxRidersGap.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    public class RidersClustering
    {
        private readonly double maxRidersGap;
        
        private readonly double maxClusterSize;
        /// <summary>
        /// Reused scratch buffer, cleared on each Cluster call; the clusters returned only copy
        /// values from it.
        /// </summary>
        private readonly List<IRouteRider> localRiders = new List<IRouteRider>();
        /// <summary>
        /// Shared result for an empty range.
        /// </summary>
        private static List<RidersCluster> EmptyList { get; } = new List<RidersCluster>();

        /// <param name="maxRidersGap">meters</param>
        /// <param name="maxClusterSize">meters</param>
        public RidersClustering(double maxRidersGap, double maxClusterSize)
        {
            this.maxRidersGap = maxRidersGap;
            this.maxClusterSize = maxClusterSize;
        }

        public IReadOnlyList<RidersCluster> Cluster(List<IRouteRider> riders, HashSet<int> excludedRiders)
        {
            localRiders.Clear();
            foreach (var rider in riders)
            {
                if (excludedRiders.Contains(rider.Id))
                    continue;
                localRiders.Add(rider);
            }
            // For example, with maxRidersGap 10 and maxClusterSize 50, distances 100, 95, 70 and
            // 68 split at the gap of 25. The result is clusters centred at 97.5 and 69, which stay
            // apart since 28.5 is not below 10.
            return ClusterRecursive(localRiders, 0, localRiders.Count);
        }

        private List<RidersCluster> ClusterRecursive(IReadOnlyList<IRouteRider> riders, int start, int length)
        {
            if (length <= 0)
                return EmptyList;
            // A single rider forms a zero-size cluster at its own distance.
            if (length == 1)
                return new List<RidersCluster> {new RidersCluster(length, riders[start].RouteDistance,
                    riders[start].RouteDistance, riders[start].UserColor, riders[start].Id)};
            var end = start + length - 1;
            // Positive because the range is ordered front first.
            var size = riders[start].RouteDistance - riders[end].RouteDistance;
            // splitIndex always lies between start + 1 and end, so both halves below hold at least
            // one rider and their first and last clusters exist.
            var (gap, splitIndex) = FindMaxGap(riders, start, length);
            if (ShouldSplit(gap, size))
            {
                var before = ClusterRecursive(riders, start, splitIndex - start);
                var after = ClusterRecursive(riders, splitIndex, end - splitIndex + 1);
                var beforeLast = before[before.Count - 1];
                var afterFirst = after[0];
                // The split can separate riders whose boundary clusters still sit close, for
                // instance after a split caused only by size. These are merged, taking the rear
                // bound from afterFirst and the front bound, colour and id from beforeLast.
                if (beforeLast.CenterDistance - afterFirst.CenterDistance < maxRidersGap)
                {
                    before.Remove(beforeLast);
                    after.Remove(afterFirst);
                    var newCluster = new RidersCluster(beforeLast.RidersCount + afterFirst.RidersCount, afterFirst.MinDistance, beforeLast.MaxDistance, 
                        beforeLast.FirstRiderColor, beforeLast.FirstRiderID);
                    before.Add(newCluster);
                    before.AddRange(after);
                }
                else
                    before.AddRange(after);
                return before;
            }
            return new List<RidersCluster> {new RidersCluster(length, riders[end].RouteDistance,
                riders[start].RouteDistance, riders[start].UserColor, riders[start].Id)};
        }

        /// <summary>
        /// Either condition alone forces a split; both limits are strict, so a gap equal to
        /// maxRidersGap keeps riders together.
        /// </summary>
        private bool ShouldSplit(double gap, double size)
        {
            if (gap > maxRidersGap)
                return true;
            if (size > maxClusterSize)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the largest drop in distance between neighbours and the index of the rider just
        /// behind it. Ties keep the first, front-most gap, and double.MinValue with -1 is returned
        /// only for ranges shorter than two.
        /// </summary>
        private static (double, int) FindMaxGap(IReadOnlyList<IRouteRider> riders, int start, int length)
        {
            double maxGap = double.MinValue;
            int maxGapIndex = -1;
            for (int i = start + 1; i < start + length; i++)
            {
                var cur = riders[i - 1].RouteDistance - riders[i].RouteDistance;
                if (cur > maxGap)
                {
                    maxGap = cur;
                    maxGapIndex = i;
                }
            }
            return (maxGap, maxGapIndex);
        }
    }
}
