/*
 * Announces that a route was picked, carrying its id, its info when available, and the context it
 * was selected in.
 */
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route.Messages
{
    public class RouteSelectedMessage
    {
        public int RouteId { get; }
        public RouteSelectionContext Context { get; }
        
        public RouteInfoData RouteInfo { get; }

        public RouteSelectedMessage(int routeId, RouteInfoData routeInfo, RouteSelectionContext context)
        {
            RouteId = routeId;
            RouteInfo = routeInfo;
            Context = context;
        }
    }
}
