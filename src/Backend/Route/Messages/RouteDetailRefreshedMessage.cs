/*
 * Announces the result of loading one route's detail. Success is false when the detail is null.
 */
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Route.Messages
{
    public class RouteDetailRefreshedMessage
    {
        public int RouteId { get; }
        public RouteDetailData RouteDetail { get; }
        
        public bool Success => RouteDetail != null;

        public RouteDetailRefreshedMessage(int routeId, RouteDetailData routeDetail)
        {
            RouteId = routeId;
            RouteDetail = routeDetail;
        }
    }
}
