using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Follows a rider's distance along the splits of a route (the last split is the finish): tells which split
    /// the rider approaches, raises <see cref="SplitPassed"/> when the rider passes one and keeps the results of
    /// each split.
    /// </summary>
    public class SplitsChecker
    {
        /// <summary>
        /// Distance before a split from which the rider approaches it.
        /// </summary>
        public const double ApproachDistance = 600d;

        private readonly List<RouteDetailSplitData> splits;
        private readonly List<List<UserSplitResultData>> results;
        private double distance;

        /// <summary>
        /// Called with the index of a split that the rider passed.
        /// </summary>
        public Action<int> SplitPassed { get; set; }

        /// <summary>
        /// Index of the split that the rider approaches, -1 when none is near.
        /// </summary>
        public int CurrentSplitIndex { get; private set; } = -1;

        public int FinishSplitIndex => splits.Count - 1;

        public List<UserSplitResultData> FinishSplitResults => GetSplitResults(FinishSplitIndex);

        /// <param name="splits">The splits sorted by distance.</param>
        /// <param name="splitResults">Known results of the splits, matched to them by distance (can be null).</param>
        /// <param name="startDistance">Distance of the rider at the start.</param>
        public SplitsChecker(List<RouteDetailSplitData> splits, List<RouteSplitResultData> splitResults, double startDistance)
        {
            this.splits = splits ?? new List<RouteDetailSplitData>();
            results = this.splits
                .Select(split => splitResults?.FirstOrDefault(r => r.Distance == split.Distance)?.UserResults)
                .ToList();
            distance = startDistance;
            CurrentSplitIndex = FindApproachedSplit();
        }

        public void Update(double newDistance)
        {
            double lastDistance = distance;
            distance = newDistance;

            for (int i = 0; i < splits.Count; i++)
            {
                if (lastDistance < splits[i].Distance && splits[i].Distance <= newDistance)
                {
                    SplitPassed?.Invoke(i);
                }
            }

            CurrentSplitIndex = FindApproachedSplit();
        }

        public RouteDetailSplitData GetSplit(int index)
        {
            return index >= 0 && index < splits.Count ? splits[index] : null;
        }

        public List<UserSplitResultData> GetSplitResults(int index)
        {
            return index >= 0 && index < results.Count ? results[index] : null;
        }

        public void SetSplitResults(int index, List<UserSplitResultData> splitResults)
        {
            if (index >= 0 && index < results.Count)
            {
                results[index] = splitResults;
            }
        }

        public Dictionary<RouteDetailSplitData, RouteSplitResultData> GetAllSplitsResults()
        {
            var all = new Dictionary<RouteDetailSplitData, RouteSplitResultData>();
            for (int i = 0; i < splits.Count; i++)
            {
                all[splits[i]] = new RouteSplitResultData
                {
                    Distance = splits[i].Distance,
                    UserResults = results[i]
                };
            }

            return all;
        }

        /// <summary>
        /// Index of the last split that the rider passed, -1 when none.
        /// </summary>
        public int GetLastPassedSplitIndex()
        {
            return splits.FindLastIndex(split => split.Distance <= distance);
        }

        private int FindApproachedSplit()
        {
            int next = splits.FindIndex(split => split.Distance > distance);
            if (next == -1 || splits[next].Distance - distance > ApproachDistance)
            {
                return -1;
            }

            return next;
        }
    }
}
