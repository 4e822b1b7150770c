/*
 * Keeps a route's riders ordered by race position and grouped into clusters. Riders are added and
 * removed by id, raising RiderAdded and RiderRemoved. Update re-sorts the list in place, numbers
 * the network and real riders in that order, and clusters everyone except the main rider and the
 * group-ride leader. SortedRiders and SortedCluster reflect the last Update call, and
 * SortedCluster is null until the first one.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    public class RidersUpdateResolver
    {
        public int MainRiderId { get; private set; }

        public int GroupRideLeaderId { get; private set; }

        private readonly List<IRouteRider> sortedRiders = new List<IRouteRider>();
        private readonly RidersClustering ridersClustering;
        private readonly HashSet<int> clusteringExcludedId = new HashSet<int>();


        private const double ScreenSize = 1024.0;
        private const double PinSize = 20.0;
        /// <summary>
        /// Pin width as a fraction of the screen, 20/1024 ≈ 0.0195; multiplied by the route length,
        /// it gives the distance two pins span on screen.
        /// </summary>
        private const double PinsScreenRatio = PinSize / ScreenSize;

        public event Action<IRider> RiderAdded = _ => { };
        public event Action<int> RiderRemoved = _ => { };

        public RidersUpdateResolver(double routeLength)
        {
            // For a 10,000 m route the threshold is about 195 m, so the clustering gets about 98 m
            // and 293 m as its two bounds.
            var clusteringThreshold = PinsScreenRatio * routeLength;
            ridersClustering = new RidersClustering(clusteringThreshold * .5, clusteringThreshold * 1.5);
        }

        public IReadOnlyList<IRouteRider> SortedRiders => sortedRiders;

        public IReadOnlyList<RidersCluster> SortedCluster { get; private set; }


        public void AddRider(IRouteRider rider)
        {
            // Duplicate ids are ignored and raise no event.
            if (ContainsRider(rider.Id))
            {
                return;
            }

            sortedRiders.Add(rider);

            RiderAdded(rider);
        }

        public void RemoveRider(int riderId)
        {
            var index = sortedRiders.FindIndex(r => r.Id == riderId);
            if (index == -1)
            {
                return;
            }

            sortedRiders.RemoveAt(index);

            RiderRemoved(riderId);
        }

        public IRouteRider GetRider(int riderId)
        {
            return sortedRiders.Find(r => r.Id == riderId);
        }

        public IRouteRider GetRiderWithUserId(int userId)
        {
            return sortedRiders.Find(r => r.UserId == userId);
        }

        public bool ContainsRider(int riderId) => GetRider(riderId) != null;

        /// <summary>
        /// groupRideLeaderId defaults to -1, which is still added to the exclusion set but matches
        /// no rider unless one has id -1.
        /// </summary>
        public void Update(int mainRiderId, int groupRideLeaderId = -1)
        {
            MainRiderId = mainRiderId;
            GroupRideLeaderId = groupRideLeaderId;
            SortRiders();
            CalculateNetRank();

            clusteringExcludedId.Clear();
            clusteringExcludedId.Add(mainRiderId);
            clusteringExcludedId.Add(groupRideLeaderId);
            SortedCluster = ridersClustering.Cluster(sortedRiders, clusteringExcludedId);
        }

        private void SortRiders()
        {
            // Insertion sort, stable and close to linear on a nearly sorted list, so riders keep
            // their previous order unless ShouldSwapRiders moves them.
            for (var i = 1; i <= sortedRiders.Count - 1; ++i)
            {
                var current = sortedRiders[i];
                var j = i - 1;
                while (j >= 0 && ShouldSwapRiders(sortedRiders[j], current))
                {
                    sortedRiders[j + 1] = sortedRiders[j];
                    --j;
                }

                sortedRiders[j + 1] = current;
            }
        }

        private void CalculateNetRank()
        {
            var rank = 0;
            foreach (var r in sortedRiders)
            {
                // Only NetRider and RealRider receive a NetRank; other riders keep their old value
                // and use no rank, so ranks run 0, 1, 2… over these riders only.
                if (r is NetRider || r is RealRider)
                {
                    r.NetRank = rank;
                    rank++;
                }
            }
        }

        /// <summary>
        /// True when first belongs after second. If either rider is at the finish, finish times
        /// decide, e.g. a rider who finished at 320 s moves behind one who finished at 300 s;
        /// otherwise the rider with more route distance goes first.
        /// </summary>
        private static bool ShouldSwapRiders(IRouteRider first, IRouteRider second)
        {
            if (first.IsAtFinish || second.IsAtFinish)
            {
                return first.FinishTime > second.FinishTime;
            }

            return first.RouteDistance < second.RouteDistance;
        }
    }
}
