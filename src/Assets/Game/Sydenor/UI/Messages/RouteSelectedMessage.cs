/*
 * Carries the id of a selected route as a read-only message value.
 */
namespace Sydenor.UI.Messages
{
    public class RouteSelectedMessage
    {
        public int RouteId { get; }

        public RouteSelectedMessage(int routeId)
        {
            RouteId = routeId;
        }
    }
}
