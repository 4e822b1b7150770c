/*
 * Pairs a recommended route with its reason type and attributes, and wraps the list in a message
 * that announces a refreshed set of recommendations.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route.Recommendation
{
    public class RouteRecommendationData
    {
        public RouteInfoData Route;
        public RecommendationType Reason;
        public RecommendationAttributesData ReasonAttributes;
    }

    public class RecommendedRoutesRefreshedMessage
    {
        public readonly List<RouteRecommendationData> RecommendedRoutes;

        public RecommendedRoutesRefreshedMessage(List<RouteRecommendationData> routes)
        {
            RecommendedRoutes = routes;
        }
    }
}
