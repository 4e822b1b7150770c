/*
 * Base for the dashboard's list of recommended routes, shared by the desktop and mobile layouts.
 * Awake adds a RecommendedRoutesViewController to the same object, and that controller pushes
 * filtered recommendations into SetRecommendedRoutes. Each subclass implements
 * SetRecommendedRoutes by calling CreateAndSetRecommendedRouteView once per item. Subclasses
 * invoke DataChanged after rebuilding their content.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Recommendation;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public abstract class RecommendedRoutesViewBase : UIView
    {
        // communicate width changes back
        public System.Action DataChanged;

        public abstract void SetRecommendedRoutes(List<RouteRecommendationData> routes);

        private RecommendedRoutesViewController Controller { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // The controller finds this view through GetComponent in its Start, so the two must
            // live on the same GameObject.
            Controller = this.AddComponent<RecommendedRoutesViewController>();
        }

        /// <summary>
        /// Returns a card for Online, Challenge or Career reasons and null for every other reason,
        /// which callers must skip. The card is created with no parent, leaving placement to the
        /// caller.
        /// </summary>
        protected RecommendedRouteViewBase CreateAndSetRecommendedRouteView(RouteRecommendationData recommendation)
        {
            RecommendedRouteViewBase recommendedRouteView = null;

            switch (recommendation.Reason)
            {
                case RecommendationType.Online:
                    recommendedRouteView = UIRect.Create<RecommendedRouteViewOnline>(null);
                    recommendedRouteView.SetRecommendationReason(recommendation.Reason);
                    (recommendedRouteView as RecommendedRouteViewOnline).SetLiveRiders(recommendation.ReasonAttributes.UsersCount.Value);
                    break;
                case RecommendationType.Challenge:
                    recommendedRouteView = UIRect.Create<RecommendedRouteViewChallenge>(null);
                    recommendedRouteView.SetRecommendationReason(recommendation.Reason);
                    (recommendedRouteView as RecommendedRouteViewChallenge).SetChallengeImageUrl(recommendation.ReasonAttributes.Challenge.ChallengeLogoUrl);
                    break;
                case RecommendationType.Career:
                    recommendedRouteView = UIRect.Create<RecommendedRouteViewCareer>(null);
                    recommendedRouteView.SetRecommendationReason(recommendation.Reason);
                    (recommendedRouteView as RecommendedRouteViewCareer).SetCareerImageUrl(Controller.GetCareerLogoUrl());
                    break;
                case RecommendationType.Unknown:
                    // ignore
                    break;
            }
                
            if (recommendedRouteView != null)
            {
                recommendedRouteView.SetRoute(recommendation.Route.Id,
                    recommendation.Route.VideoScreen,
                    recommendation.Route.Profile,
                    recommendation.Route.Name,
                    recommendation.Route.CountryCode,
                    recommendation.Route.Length,
                    recommendation.Route.Upclimb,
                    Controller.UnitSystem);
                
                // Clicks on the card go to the controller, which publishes the route selection.
                recommendedRouteView.RouteClickedAction = Controller.RouteSelected;
            }

            return recommendedRouteView;
        }
    }
}
