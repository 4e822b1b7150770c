/*
 * Abstract overlay screen that shows one finished activity: its info, title, power and heart-rate
 * zones, route details, rating and a lap or group-ride result. Subclasses supply each view through
 * the Create methods, which Initialize calls once. An outside caller then pushes data in through
 * the Set methods, and each Set method forwards its values unchanged to the matching view. Awake
 * attaches the controller component before Initialize builds the views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.Activity;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.Title;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Activity.GroupRide;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    public abstract class ActivityDetailScreenBase : OverlayScreen
    {
        /// <summary>
        /// View slots filled by Initialize from the subclass factories; they stay null until then,
        /// so the Set methods must not run earlier.
        /// </summary>
        protected ActivityInfoViewBase activityInfo;
        protected TitleViewBase title;
        protected ActivityZonesViewBase activityZones;
        protected ActivityRouteViewBase routeView;
        protected ActivityRatingViewBase ratingView;
        protected MultiLapResultViewBase multiLapResultView;
        /// <summary>
        /// Holds either a multi-lap or a group-ride result view. This class never assigns it, so
        /// when it is left null the two result setters do nothing.
        /// </summary>
        protected UIView resultView;

        protected abstract TitleViewBase CreateTitleView();
        protected abstract ActivityInfoViewBase CreateActivityInfoView();
        protected abstract ActivityRouteViewBase CreateRouteView();
        protected abstract ActivityZonesViewBase CreateZonesView();
        protected abstract ActivityRatingViewBase CreateRatingView();
        /// <summary>
        /// Each subclass decides how the import state is shown and what the callbacks are wired to:
        /// the diary action receives the activity id, and the re-upload action takes none.
        /// </summary>
        public abstract void SetImportState(ActivityImportState state, int activityId, Action<int> showTrainingDiaryAction, Action reuploadAction);

        public ActivityDetailScreenController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            Controller = AddComponent<ActivityDetailScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.title = CreateTitleView();
            // Closing from the title's close button and closing with Escape both end in the same
            // Close path.
            this.title.CloseButtonAction = Close;
            this.activityInfo = CreateActivityInfoView();
            this.activityZones = CreateZonesView();
            this.routeView = CreateRouteView();
            this.ratingView = CreateRatingView();
            
            CloseOnEscape = true;
        }

        public void SetActivityInfoCycling(DateTime startTimeUtc, double difficulty, double tss, double intensity, double averageHr, double averageCadence, double averagePower, double averageSpeed, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            // Cycling and running share one info view and call two different Set overloads, told
            // apart by their parameter lists.
            this.activityInfo.Set(startTimeUtc, difficulty, tss, intensity, averageHr, averageCadence, averagePower, averageSpeed, unitSystem, totalTime, movingTime, distance, maxAltitude, climb, work);
        }

        public void SetActivityInfoRunning(DateTime startTimeUtc, double difficulty, double avgHeartRate, double stepsPerMinute, double pace, UnitSystem unitSystem, double totalTime, double movingTime, double distance, double maxAltitude, double climb, double work)
        {
            this.activityInfo.Set(startTimeUtc, difficulty, avgHeartRate, stepsPerMinute, pace, unitSystem, totalTime, movingTime, distance, maxAltitude, climb, work);
        }

        public void SetTitle(string countryCode, string activityName)
        {
            title.SetTitle(activityName);
            // The flag sprite is built from the country code and shown as a 40 by 27 title icon.
            var countryFlag = CountryFlagImage.CreateSprite(countryCode);
            title.SetTitleIcon(countryFlag, new Vector2(40, 27));
        }

        public virtual void SetRouteDetail(RouteDetailData route, UnitSystem unitSystem, Action<bool> favouriteAction)
        {
            // Both waiting indicators are switched off before the null check, so a null route
            // still ends the loading state, only without filling in any route data.
            ratingView.SetWaitingIndicator(false);
            routeView.SetWaitingIndicator(false);

            if (route is null) return;

            var routeInfo = route.RouteInfo;
            
            // Highest video quality among the route's videos, or 0 when the route has no video.
            // For example, videos of quality 2 and 4 give 4.
            int maxQuality = routeInfo.HasVideo ? routeInfo.Videos.Max(v => v.Quality) : 0;

            routeView.Set(routeInfo.Rating, routeInfo.Length, routeInfo.AvgSlope, routeInfo.MaxSlope,
                route.Record.TotalSeconds, routeInfo.IsFavourite, maxQuality, unitSystem, routeInfo.VideoScreen, 
                routeInfo.Profile, favouriteAction);
        }

        public virtual void SetRatingView(Action<int> ratingChangedAction)
        {
            ratingView.Set(ratingChangedAction);
        }

        public virtual void SetMultiLapResult(MultiLapResultData resultData)
        {
            if (resultView == null) return;

            (resultView as MultiLapResultViewBase).Set(resultData.BestLapTime, resultData.AverageLapTime);
            // Setting the result changes what the view holds, so the screen is flagged for a new
            // layout pass.
            this.NeedsLayoutChildren = true;
        }

        public virtual void SetGroupRideResult(GroupRideResultData resultData)
        {
            if (resultView == null) return;

            (resultView as GroupRideResultViewBase).Set(resultData.AveragePower, resultData.TotalPowerSavings, resultData.PowerData, resultData.SavingsData);
            // Same flow as the lap result: it returns early when no result view exists, then
            // requests a new layout.
            this.NeedsLayoutChildren = true;
        }

        public void SetZones(List<double> powerZonesTime, List<double> powerZonesPercent, List<double> hrZonesTime = null, List<double> hrZonesPercent = null)
        {
            // The heart-rate lists may be omitted, and the null defaults are passed on to the
            // zones view.
            activityZones.AddZoneValues(powerZonesTime, powerZonesPercent, hrZonesTime, hrZonesPercent);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            title.Width = Width;
            title.Layout(0.5f, 0, 0.5f, 0);
            // The title goes first, stretched to the screen width, because both panels below use
            // its height as their top offset. The 20 offsets keep a gap on the panels' inner
            // sides.
            activityInfo.Layout(0.5f, 0, 1, 0, 0, title.GetHeight(), 20, 0);
            routeView.Layout(0.5f, 0, 0, 0, 20, title.GetHeight(), 0, 0);
        }
    }
}
