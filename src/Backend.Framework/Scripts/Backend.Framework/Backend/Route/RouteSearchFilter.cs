/*
 * Carries route search criteria to ApiOperationGetRoutesList; RouteManager.SearchRoutes overwrites
 * SportProfile with its active profile before sending.
 */
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route
{
    public class RouteSearchFilter
    {
        public int CategoryId { get; set; }
        public string Name { get; set; } 
        public bool SupportsAr { get; set; } 
        public bool ArFirst { get; set; }  
        public SportProfile SportProfile { get; set; } 
    }
}
