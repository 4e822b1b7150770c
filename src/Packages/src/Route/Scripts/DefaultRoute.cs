/*
 * Supplies the fallback route for a sport profile. Running gets one route, and every other
 * profile, cycling included, gets the other.
 */
using System;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route
{
    public static class DefaultRoute
    {
        public static Int32 GetDefaultRouteId(SportProfile activeSportProfile)
        {
            switch (activeSportProfile)
            {
                case SportProfile.Running:
                    return 55362;
                default:
                    return 78174;
            }
        }

        /// <summary>
        /// Builds a new RouteInfoData on every call. Its Id comes from GetDefaultRouteId, so the id
        /// and the summary can't drift apart. Length and Upclimb are fixed values for that route.
        /// </summary>
        public static RouteInfoData GetDefaultRouteInfo(SportProfile activeSportProfile)
        {
            switch (activeSportProfile)
            {
                case SportProfile.Running:
                    return new RouteInfoData
                    {
                        Name = "IronMan Barcelona Running Course",
                        VideoScreen = "https://cdn.example/routes/55362/video/thumbnail_313x147.png",
                        Length = 12580.0,
                        Upclimb = 17,
                        Id = GetDefaultRouteId(activeSportProfile)
                    };

                default:
                    return new RouteInfoData
                    {
                        Name = "Yvonand - Payerne",
                        VideoScreen = "https://media-cdn.example/routes/78174/profile/profile_313x147.png",
                        Length = 25580.0,
                        Upclimb = 213,
                        Id = GetDefaultRouteId(activeSportProfile)
                    };

            }
        }
    }
}
