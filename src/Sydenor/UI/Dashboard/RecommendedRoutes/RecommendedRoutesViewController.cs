/*
 * Supplies the recommended-routes view with data and handles its route clicks. Awake resolves the
 * route, user and challenge managers from the IoC container. Start finds the view on the same
 * object and fills it, and each RecommendedRoutesRefreshedMessage fills it again.
 * SetRecommendedRoutes drops Unknown, Featured and Friend recommendations before handing the list
 * to the view.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.User;
using PeldaRia.Utils.Units;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Dashboard.RecommendedRoutes
{
    public class RecommendedRoutesViewController : ViewController, IHandle<RecommendedRoutesRefreshedMessage>
    {
        /// <summary>
        /// This is read from the current user on every access, so a changed unit setting applies
        /// the next time cards are built.
        /// </summary>
        public UnitSystem UnitSystem => userManager.GetUser().UnitSystem;

        private RouteManager routeManager;
        private IUserManager userManager;
        private IChallengeManager challengeManager;
        private RecommendedRoutesViewBase view;
        private bool recommendationsRefreshed = false;

        protected override void Awake()
        {
            base.Awake();
            routeManager = IoC.Get<RouteManager>();
            userManager = IoC.Get<IUserManager>();
            challengeManager = IoC.Get<IChallengeManager>();
        }

        protected override void Start()
        {
            base.Start();

            this.view = this.GetComponent<RecommendedRoutesViewBase>();
            SetRecommendedRoutes();

            // no need to re-subscribe or un-subscribe on reconnection, this is all in Unity main thread
        }

        void Update()
        {
            if (recommendationsRefreshed)
            {
                SetRecommendedRoutes();
                recommendationsRefreshed = false;
            }
        }

        public void RouteSelected(int routeId)
        {
            this.messenger.PublishOnUIThread(new RouteSelectedMessage(routeId, null, RouteSelectionContext.DashboardRoute));
        }

        public string GetCareerLogoUrl()
        {
            return userManager.GetUser().Career.LogoVerticalUrl;
        }

        private void SetRecommendedRoutes()
        {
            // filter out not actually recommended - featured routes and friend rides - when there are 4 items recommended
            var recommended = this.routeManager.GetRecommended()
                .Where(r => r.Reason != RecommendationType.Unknown
                            && r.Reason != RecommendationType.Featured
                            && r.Reason != RecommendationType.Friend).ToList();

            this.view.SetRecommendedRoutes(recommended);
        }

        public void Handle(RecommendedRoutesRefreshedMessage message)
        {
            // This rebuilds immediately, and the view replaces all of its existing cards.
            SetRecommendedRoutes();
        }
    }
}
