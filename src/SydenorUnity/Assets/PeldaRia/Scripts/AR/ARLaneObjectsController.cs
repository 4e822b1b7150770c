using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PeldaRia.AR
{
    /// <summary>
    /// AR scene whose riders move on lanes across the road: a rider that comes close behind another one on the
    /// same lane moves out to the next lane to overtake, and comes back when the way is free. At the start the
    /// riders stand in a grid of lanes by start position.
    /// </summary>
    public abstract class ARLaneObjectsController : ARObjectsController
    {
        /// <summary>
        /// Length of the start region, where riders keep their start grid lanes.
        /// </summary>
        public const float StartRegionLength = 200f;

        /// <summary>
        /// Lanes changed per second.
        /// </summary>
        private const float LaneChangeSpeed = 1f;

        protected readonly Dictionary<int, ARLaneObject> riderObjects = new Dictionary<int, ARLaneObject>();

        /// <summary>
        /// Width of a lane, in metres.
        /// </summary>
        public float LaneWidth { get; protected set; } = 0.8f;

        /// <summary>
        /// Width of the road in the start region, in metres.
        /// </summary>
        public float StartRegionRouteWidth { get; protected set; } = 6f;

        /// <summary>
        /// Riders stand in a start grid at the beginning of the route.
        /// </summary>
        public bool AllowStartOrder { get; set; } = true;

        /// <summary>
        /// Distance behind another rider, in metres, from which a rider moves out to overtake.
        /// </summary>
        public float OvertakingThreshold { get; set; } = 2f;

        public IEnumerable<ARLaneObject> ArRiders => riderObjects.Values;

        public bool TryGetArRider(int riderId, out ARLaneObject arRider)
        {
            return riderObjects.TryGetValue(riderId, out arRider);
        }

        protected virtual void Start()
        {
        }

        protected override void Update()
        {
            UpdateLanes();
            base.Update();
        }

        /// <summary>
        /// Overtaking distance at a route distance: in the start region the grid is kept.
        /// </summary>
        public float GetOvertakingThreshold(float routeDistance)
        {
            return IsInStartRegion(routeDistance) ? 0f : OvertakingThreshold;
        }

        /// <summary>
        /// Route distance where the model of a rider stands (the rider's lap distance until it has a model).
        /// </summary>
        protected float GetModelRouteDistance(int riderId, float lapDistance)
        {
            return riderObjects.TryGetValue(riderId, out var riderObject) ? riderObject.Distance : lapDistance;
        }

        /// <summary>
        /// Lane for a rider who appears: its start grid lane at the start, otherwise the first lane that no near
        /// rider takes.
        /// </summary>
        /// <param name="startPosition">Position in the start grid, -1 when unknown.</param>
        protected double GetLane(float routeDistance, float modelDistance, int startPosition)
        {
            int lanes = Mathf.Max(1, (int) (StartRegionRouteWidth / LaneWidth));
            if (startPosition >= 0 && IsInStartRegion(routeDistance))
            {
                return startPosition % lanes;
            }

            var takenLanes = riderObjects.Values
                .Where(o => Mathf.Abs(o.Distance - modelDistance) < OvertakingThreshold)
                .Select(o => o.Lane)
                .ToList();

            int lane = 0;
            while (takenLanes.Any(taken => Mathf.Abs(taken - lane) < 1f))
            {
                lane++;
            }

            return lane;
        }

        /// <summary>
        /// Part of a lane by which a rider moves out because of the rider ahead: 1 when right behind, 0 from the
        /// threshold distance on.
        /// </summary>
        protected float GetCollisionParameter(float aheadRouteDistance, float riderRouteDistance, float threshold)
        {
            if (threshold <= 0)
            {
                return 0;
            }

            return Mathf.Clamp01(1f - Mathf.Abs(aheadRouteDistance - riderRouteDistance) / threshold);
        }

        private bool IsInStartRegion(float routeDistance)
        {
            return AllowStartOrder && routeDistance < StartRegionLength;
        }

        private void UpdateLanes()
        {
            var objects = riderObjects.Values.OrderByDescending(o => o.Distance).ToList();
            float cameraLane = objects.FirstOrDefault(o => o.FixedCameraLane)?.Lane ?? 0;
            float deltaTime = Time.deltaTime;

            for (int i = 0; i < objects.Count; i++)
            {
                var rider = objects[i];
                rider.DistanceSort = i;
                rider.LaneWidth = LaneWidth;
                rider.LaneCamera = cameraLane;

                float targetLane = rider.Lane;
                if (!IsInStartRegion(rider.RouteDistance) && !rider.IsAtFinish)
                {
                    targetLane = GetFreeLane(objects, i);
                }

                float lane = deltaTime > 0
                    ? Mathf.MoveTowards(rider.Lane, targetLane, LaneChangeSpeed * deltaTime)
                    : rider.Lane;
                rider.DeltaLane = deltaTime > 0 ? (lane - rider.Lane) / deltaTime : 0;
                rider.Lane = lane;
            }
        }

        /// <summary>
        /// Lowest lane from the rider's own on which no rider ahead is within the overtaking distance, or the
        /// innermost free lane when the rider's lane is taken.
        /// </summary>
        private float GetFreeLane(List<ARLaneObject> sortedObjects, int index)
        {
            var rider = sortedObjects[index];
            float threshold = GetOvertakingThreshold(rider.RouteDistance);

            bool Taken(float lane) => sortedObjects.Take(index).Any(ahead =>
                ahead.Distance - rider.Distance < threshold && Mathf.Abs(ahead.Lane - lane) < 1f);

            float current = Mathf.Round(rider.Lane);
            for (float lane = 0; lane <= current; lane++)
            {
                if (!Taken(lane))
                {
                    return lane;
                }
            }

            float next = current + 1;
            while (Taken(next))
            {
                next++;
            }

            return next;
        }
    }
}
