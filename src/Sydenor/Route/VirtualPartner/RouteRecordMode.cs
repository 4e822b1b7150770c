/*
 * Recording mode of a route ride, with Unspecified as the default at 0.
 */
namespace Sydenor.Backend.Route.VirtualPartner
{
    public enum RouteRecordMode
    {
        Unspecified = 0,
        TimeTrial = 1,
        Normal = 2
    }
}
