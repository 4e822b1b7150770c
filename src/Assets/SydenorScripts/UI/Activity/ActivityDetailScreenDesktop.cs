/*
 * Desktop layout of the activity detail screen: it creates the desktop title, info, route and
 * zones views and picks compact or full rating and import-state views from the controller's
 * UseCompactViews. Because the flag can be set after the views were created, SetRatingView and
 * SetImportState replace a full view with its compact variant on demand and flag a relayout. Every
 * setter that can change which buttons are visible ends by rebuilding the directional navigation
 * graph, which links the close, zone paging, favourite, action and rating controls left, right, up
 * and down.
 */
using System;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityDetailScreenDesktop : ActivityDetailScreenBase
    {
        private UINavigation navigation;
        private ActivityImportStateView importStateView;

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(this.transform);
        }

        protected override ActivityInfoViewBase CreateActivityInfoView()
        {
            return UIRect.Create<ActivityInfoViewDesktop>(this.transform);
        }

        protected override ActivityRouteViewBase CreateRouteView()
        {
            return UIRect.Create<ActivityRouteViewDesktop>(this.transform);
        }

        protected override ActivityZonesViewBase CreateZonesView()
        {
            return UIRect.Create<ActivityZonesViewDesktop>(this.transform);
        }

        /// <summary>
        /// The choice depends on UseCompactViews at creation time; SetRatingView corrects it later
        /// if the flag changed.
        /// </summary>
        protected override ActivityRatingViewBase CreateRatingView()
        {
            return this.Controller.UseCompactViews
                ? UIRect.Create<ActivityRatingViewCompact>(this.transform)
                : (ActivityRatingViewBase)UIRect.Create<ActivityRatingViewDesktop>(this.transform);
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.importStateView = this.Controller.UseCompactViews
                ? UIRect.Create<ActivityImportStateViewCompact>(this.transform)
                : UIRect.Create<ActivityImportStateView>(this.transform);

            this.navigation = this.AddComponent<UINavigation>();
        }

        public override void SetImportState(Backend.Activity.ActivityImportState state, int activityId,
            Action<int> showTrainingDiaryAction, Action reuploadAction)
        {
            // The full import view is destroyed and replaced only once compact mode is on.
            // NeedsLayoutChildren makes the new view get positioned, since it was created after
            // the last layout.
            if (this.Controller.UseCompactViews && !(this.importStateView is ActivityImportStateViewCompact))
            {
                UnityEngine.Object.Destroy(this.importStateView.gameObject);
                this.importStateView = UIRect.Create<ActivityImportStateViewCompact>(this.transform);
                this.NeedsLayoutChildren = true;
            }

            this.importStateView.Set(state, activityId, showTrainingDiaryAction, reuploadAction);

            // The action button may have been shown or hidden by Set, so the navigation links are
            // rebuilt.
            this.UpdateNavigation();
        }


        public override void SetRatingView(Action<int> ratingChangedAction)
        {
            if (this.Controller.UseCompactViews && !(this.ratingView is ActivityRatingViewCompact))
            {
                UnityEngine.Object.Destroy(this.ratingView.gameObject);
                this.ratingView = UIRect.Create<ActivityRatingViewCompact>(this.transform);
                this.NeedsLayoutChildren = true;
            }

            base.SetRatingView(ratingChangedAction);

            this.UpdateNavigation();

        }

        public override void SetMultiLapResult(MultiLapResultData resultData)
        {
            // A new result view is created for each call before the base class fills it with data.
            this.resultView = UIRect.Create<MultiLapResultViewBase>(this.transform);
            base.SetMultiLapResult(resultData);
        }

        public override void SetGroupRideResult(GroupRideResultData resultData)
        {
            this.resultView = UIRect.Create<GroupRideResultViewBase>(this.transform);
            base.SetGroupRideResult(resultData);
        }

        public override void SetRouteDetail(Backend.Route.Detail.RouteDetailData route, UnitSystem unitSystem, Action<bool> favouriteAction)
        {
            base.SetRouteDetail(route, unitSystem, favouriteAction);
            this.UpdateNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            this.activityZones.Layout(0.5f, 0, 1f, 0, 0, 509, 20, 0);
            if (this.resultView != null)
            {
                this.resultView.Layout(0.5f, 0, 0, 0, 20, 304, 0, 0);
            }

            // Compact and full rating views are laid out at different offsets, and the same
            // applies to the import-state view below.
            if (this.ratingView is ActivityRatingViewCompact)
            {
                this.ratingView.Layout(0.5f, 0, 0, 0, 20, 509, 0, 0);
            }
            else
            {
                this.ratingView.Layout(0.5f, 0, 0, 0, 20, 304, 0, 0);
            }

            if (this.importStateView is ActivityImportStateViewCompact)
            {
                this.importStateView.Layout(0.5f, 0, 0, 0, 488, 509, 0, 0);
            }
            else
            {
                this.importStateView.Layout(0.5f, 0, 0, 0, 20, 509, 0, 0);
            }
        }

        /// <summary>
        /// Rebuilds navigation from scratch. Only present controls get nodes: prev and next when
        /// active in the hierarchy, favourite when the route view has one, and the action button
        /// when it exists and is not hidden. Missing nodes are null, and the ?? chains below route
        /// each direction to the next available control.
        /// </summary>
        private void UpdateNavigation()
        {
            this.navigation.Clear();

            var closeButtonNode = this.navigation.Add(this.title.CloseButton.ButtonComponent);
            var prevButtonNode = this.activityZones.PrevButton.ActiveInHierarchy
                ? this.navigation.Add(this.activityZones.PrevButton.ButtonComponent)
                : null;
            var nextButtonNode = this.activityZones.NextButton.ActiveInHierarchy
                ? this.navigation.Add(this.activityZones.NextButton.ButtonComponent)
                : null;

            var favouriteButtonNode = this.routeView.FavouriteButton == null
                ? null
                : this.navigation.Add(this.routeView.FavouriteButton.ButtonComponent);

            var startButtonNode = this.importStateView.ActionButton == null || this.importStateView.ActionButton.Hidden
                ? null
                : this.navigation.Add(this.importStateView.ActionButton.ButtonComponent);

            var (ratingStarsNodeList, ratingNode) = NavigationNodesFactory.GetRatingViewNodes(this.navigation, this.ratingView.RatingView);

            // default selected control
            var defaultSelectNode = this.Controller.UseCompactViews ? closeButtonNode : (startButtonNode ?? nextButtonNode ?? prevButtonNode);

            // Fallback targets: for example, without a favourite button, favouriteOrCloseNode is
            // the close button, and without rating stars, ratingOrDefaultNode is
            // defaultSelectNode.
            var favouriteOrCloseNode = favouriteButtonNode ?? closeButtonNode;
            var ratingOrDefaultNode = ratingNode ?? defaultSelectNode;
            var sideFromCloseButtonNode = favouriteButtonNode ?? ratingOrDefaultNode;
            var upFromCloseButtonNode = startButtonNode ?? ratingNode ?? favouriteButtonNode ?? nextButtonNode ?? prevButtonNode;
            var zonesOrCloseNode = nextButtonNode ?? prevButtonNode ?? closeButtonNode;

            // close button navigation
            closeButtonNode.Left(sideFromCloseButtonNode).Right(sideFromCloseButtonNode).Down(sideFromCloseButtonNode).Up(upFromCloseButtonNode);

            // favourite button navigation
            favouriteButtonNode?.Left(zonesOrCloseNode).Right(closeButtonNode).Down(ratingOrDefaultNode).Up(closeButtonNode);

            // rating view navigation
            NavigationNodesFactory.CreateRatingViewNavigation(ratingStarsNodeList, zonesOrCloseNode,
                this.Controller.UseCompactViews ? startButtonNode : closeButtonNode, defaultSelectNode, favouriteOrCloseNode);

            if (startButtonNode != null)
            {
                // In compact mode the action button points left to the rating and up to favourite;
                // otherwise it points left to the zone buttons or close, and up to the rating.
                startButtonNode
                    .Left(this.Controller.UseCompactViews ? ratingNode : zonesOrCloseNode)
                    .Right(closeButtonNode)
                    .Down(closeButtonNode)
                    .Up(this.Controller.UseCompactViews ? favouriteButtonNode : ratingNode ?? favouriteOrCloseNode);
            }

            var upFromPrevNextButtonNode = this.Controller.UseCompactViews
                ? closeButtonNode
                : ratingNode ?? favouriteButtonNode ?? closeButtonNode;

            // A null side node in compact mode makes the zone buttons' left and right fall through
            // to the action button and the rating instead.
            var prevNextSideNode = this.Controller.UseCompactViews
                ? null
                : startButtonNode ?? upFromPrevNextButtonNode;

            nextButtonNode?.Left(prevButtonNode ?? (this.Controller.UseCompactViews ? startButtonNode : prevNextSideNode))
                .Right(this.Controller.UseCompactViews ? ratingNode : prevNextSideNode)
                .Down(closeButtonNode)
                .Up(upFromPrevNextButtonNode);

            prevButtonNode?.Left(this.Controller.UseCompactViews ? startButtonNode : prevNextSideNode).Right(nextButtonNode ?? prevNextSideNode).Down(closeButtonNode).Up(upFromPrevNextButtonNode);

            // The close button is always the navigation default, whatever defaultSelectNode
            // resolved to above.
            this.navigation.Default = closeButtonNode;
            this.navigation.UpdateTopology();
        }
    }
}
