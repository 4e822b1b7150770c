/*
 * Summarises a group of riders along the route as a count, the distance span, a centre and the
 * front rider's colour and id.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Riders;
using UnityEngine;

namespace Sydenor.Backend.Training
{
    public class RidersCluster
    {
        public int RidersCount { get; }
        
        public double ClusterSize {get;}
        
        public double MinDistance { get; }
        
        public double MaxDistance { get; }
        
        public double CenterDistance {get;}
        
        public Color FirstRiderColor { get; }
        
        public int FirstRiderID { get; }
        
        /// <summary>
        /// Expects riders ordered front first: the first entry supplies MaxDistance, colour and id,
        /// and the last entry supplies MinDistance. An empty list throws from First.
        /// </summary>
        public RidersCluster(IReadOnlyList<IRouteRider> riders)
        {
            var first = riders.First();
            RidersCount = riders.Count;
            MinDistance = riders.Last().RouteDistance;
            MaxDistance = first.RouteDistance;
            ClusterSize = MaxDistance - MinDistance;
            FirstRiderColor = first.UserColor;
            FirstRiderID = first.Id;
        }

        public RidersCluster(int count, double minDistance, double maxDistance, Color userColor, int firstID)
        {
            RidersCount = count;
            MinDistance = minDistance;
            MaxDistance = maxDistance;
            ClusterSize = MaxDistance - MinDistance;
            // The centre is the midpoint; for example, min 95 and max 100 give size 5 and centre
            // 97.5.
            CenterDistance = MinDistance + ClusterSize / 2;
            FirstRiderColor = userColor;
            FirstRiderID = firstID;
        }
    }
}
