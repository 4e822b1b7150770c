/*
 * Desktop route dashboard that fills the left half of its parent and places route detail, toggle
 * bar, virtual partners, challenges and recommended routes in fixed 447-unit-wide slots. The new
 * properties return the base views cast to their desktop types, so the base properties must hold
 * desktop instances, or the casts throw.
 */
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.RecommendedRoutes;
using Sydenor.UI.Dashboard.RouteDetail;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard {
    public class RouteDashboardViewDesktop : RouteDashboardViewBase {
        
        public new ChallengesViewDesktop ChallengesView {
            get { return (ChallengesViewDesktop)base.ChallengesView; }
            protected set { base.ChallengesView = value; }
        }

        public new RecommendedRoutesViewDesktop RecommendedRoutesView {
            get { return (RecommendedRoutesViewDesktop)base.RecommendedRoutesView; }
            protected set { base.RecommendedRoutesView = value; }
        }

        protected override void Initialize() {
            base.Initialize();
            // This relies on the controller attached in Awake, because the view type depends on
            // the controller's current sport profile.
            CreateVirtualPartnersView();

            RouteDetailView = UIRect.Create<RouteDetailViewDesktop>(transform);
            RouteDetailView.Size = new Vector2(447f, 224f);
            
            Controller.RouteDetailController = RouteDetailView.Controller;
            
            ChallengesView = UIRect.Create<ChallengesViewDesktop>(transform);
            ChallengesView.Size = new Vector2(447f, 257f);

            RecommendedRoutesView = UIRect.Create<RecommendedRoutesViewDesktop>(transform);
            RecommendedRoutesView.Size = new Vector2(447f, 239f);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            // Size is taken from the parent on every layout pass: half its width and its full
            // height.
            Size = new Vector2(ParentSize.x / 2, ParentSize.y);
            Layout(0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);

            RouteDetailView.Layout(0.5f, 0.5f, 1f, 1f, 0f, 0f, 20f, 70f);

            ChallengesView.Layout(0.5f, 0.5f, 0f, 1f, 20, 0f, 0, 4f);

            // ChallengesView is inactive for the running profile (set in UpdateView). In that case
            // virtual partners use the same anchors as ChallengesView, with a last offset of 104
            // instead of 4.
            if (ChallengesView.Active) {
                VirtualPartnersView.Layout(0.5f, 0.5f, 1f, 0f, 0f, 74f, 20f, 0f);
            }else {
                VirtualPartnersView.Layout(0.5f, 0.5f, 0f, 1f, 20, 0, 0, 104f);
            }

            TrainingModeToggleBar.Width = 447f;
            TrainingModeToggleBar.Layout(0.5f, 0.5f, 1f, 0.5f, 0f, 0f, 20f, 0f);

            RecommendedRoutesView.Layout(0.5f, 0.5f, 0f, 0f, 20f, 74f, 0f, 0f);
        }
    }
}
