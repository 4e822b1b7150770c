/*
 * Reports the outcome of refreshing one route's detail; Success is only whether a detail object
 * was supplied, so a null detail means the refresh failed.
 */
namespace Sydenor.Backend.Route.Detail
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
