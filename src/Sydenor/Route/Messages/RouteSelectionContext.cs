/*
 * Whether a route is being picked for the dashboard or for a workout; DashboardRoute is the
 * default at 0.
 */
namespace Sydenor.Backend.Route.Messages
{
    public enum RouteSelectionContext
    {
        DashboardRoute = 0,
        WorkoutRoute = 1
    }
}
