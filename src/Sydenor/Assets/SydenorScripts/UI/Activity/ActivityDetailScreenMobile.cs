/*
 * Mobile layout of the activity detail screen: it creates mobile title, info, route and zones
 * views and picks a compact or full rating view from the controller's UseCompactViews.
 * SetRatingView and SetRouteDetail swap in compact views when the flag is on but the created view
 * is the full one. Import state has no view of its own here and is handed to the mobile activity
 * info view. LayoutChildren places zones, rating and the compact route view in a row to the right
 * of the activity info, and any result view below the title.
 */
using System;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Common.Title;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public class ActivityDetailScreenMobile : ActivityDetailScreenBase
    {
        protected override TitleViewBase CreateTitleView()
        {
            return PeldaRia.UI.UIRect.Create<TitleViewMobile>(this.transform);
        }

        protected override ActivityInfoViewBase CreateActivityInfoView()
        {
            return PeldaRia.UI.UIRect.Create<ActivityInfoViewMobile>(this.transform);
        }

        protected override ActivityRouteViewBase CreateRouteView()
        {
            return PeldaRia.UI.UIRect.Create<ActivityRouteViewMobile>(this.transform);
        }

        protected override ActivityZonesViewBase CreateZonesView()
        {
            return PeldaRia.UI.UIRect.Create<ActivityZonesViewMobile>(this.transform);
        }

        protected override ActivityRatingViewBase CreateRatingView()
        {
            return this.Controller.UseCompactViews
                ? PeldaRia.UI.UIRect.Create<ActivityRatingViewMobileCompact>(this.transform)
                : (ActivityRatingViewBase)PeldaRia.UI.UIRect.Create<ActivityRatingViewMobile>(this.transform);
        }

        /// <summary>
        /// This replaces a full rating view with the compact one when compact mode turned on after
        /// creation, and flags a relayout for it.
        /// </summary>
        public override void SetRatingView(Action<int> ratingChangedAction)
        {
            if (this.Controller.UseCompactViews && !(this.ratingView is ActivityRatingViewMobileCompact))
            {
                UnityEngine.Object.Destroy(this.ratingView.gameObject);
                this.ratingView = PeldaRia.UI.UIRect.Create<ActivityRatingViewMobileCompact>(this.transform);
                this.NeedsLayoutChildren = true;
            }

            base.SetRatingView(ratingChangedAction);
        }

        /// <summary>
        /// The route view switches to its compact variant only in compact mode; LayoutChildren then
        /// positions it next to the rating view.
        /// </summary>
        public override void SetRouteDetail(Backend.Route.Detail.RouteDetailData route, UnitSystem unitSystem, Action<bool> favouriteAction)
        {
            if (this.Controller.UseCompactViews && !(this.routeView is ActivityRouteViewMobileCompact))
            {
                UnityEngine.Object.Destroy(this.routeView.gameObject);
                this.routeView = PeldaRia.UI.UIRect.Create<ActivityRouteViewMobileCompact>(this.transform);
                this.NeedsLayoutChildren = true;
            }

            base.SetRouteDetail(route, unitSystem, favouriteAction);
        }

        public override void SetMultiLapResult(MultiLapResultData resultData)
        {
            this.resultView = PeldaRia.UI.UIRect.Create<MultiLapResultViewMobile>(this.transform);
            base.SetMultiLapResult(resultData);
        }

        public override void SetGroupRideResult(GroupRideResultData resultData)
        {
            this.resultView = PeldaRia.UI.UIRect.Create<GroupRideResultViewMobile>(this.transform);
            base.SetGroupRideResult(resultData);
        }
        
        /// <summary>
        /// This forwards to the ActivityInfoViewMobile created by CreateActivityInfoView; no
        /// separate import-state view is built on mobile.
        /// </summary>
        public override void SetImportState(Backend.Activity.ActivityImportState state, int activityId,
            Action<int> showTrainingDiaryAction, Action reuploadAction)
        {
            (this.activityInfo as ActivityInfoViewMobile).SetImportState(state, activityId, showTrainingDiaryAction, reuploadAction);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Zones sit 20 units right of the info view, centred on it vertically, and the rating
            // view is bottom-aligned with the info view.
            this.activityZones.CenterY = this.activityInfo.CenterY;
            this.activityZones.Left = this.activityInfo.Right + 20;

            this.ratingView.Bottom = this.activityInfo.Bottom;
            this.ratingView.Left = this.activityInfo.Right + 20;

            // Only the compact route view is moved into the row; a full route view keeps the base
            // layout.
            if (this.routeView is ActivityRouteViewMobileCompact)
            {
                this.routeView.CenterY = this.ratingView.CenterY;
                this.routeView.Left = this.ratingView.Right + 20;
            }

            if (this.resultView != null)
            {
                // The result view is offset down by the title's height so it starts below the
                // title.
                this.resultView.Layout(0.5f, 0, 0, 0, 20, this.title.GetHeight(), 0, 0);
            }
        }

    }
}
