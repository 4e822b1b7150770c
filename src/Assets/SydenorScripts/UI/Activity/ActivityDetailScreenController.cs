/*
 * Fills an activity detail screen with the data of one finished activity and turns the screen's
 * user actions back into manager calls. Awake must run first because it resolves the screen, the
 * route and activity managers and the user that every later step reads. SetActivityData then
 * checks its input, looks up the route detail and pushes title, summary statistics, route, rating,
 * zones and import state to the screen in a fixed order, followed by any multi-lap or group-ride
 * result. The callbacks handed to the screen act on the stored routeId and activityData. The two
 * message handlers refresh the route or import state only when the message matches the activity
 * shown.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.UI.Activity.GroupRide;
using Sydenor.UI.Activity.MultiLap;
using Sydenor.UI.Common.Screens;
using PeldaRia.Utils.Units;
using System;
using System.Collections.Generic;

namespace Sydenor.UI.Activity
{
    public class ActivityDetailScreenController : BaseScreenController,
        IHandle<RouteDetailRefreshedMessage>,
        IHandle<ActivityImportRefreshedMessage>
    {
        private ActivityDetailScreenBase screen;
        private RouteManager routeManager;
        private IActivityManager activityManager;

        private UserData user;
        /// <summary>
        /// Read on each access, so it follows the user's current unit setting without caching.
        /// </summary>
        private UnitSystem unitSystem => user.UnitSystem;

        private ActivityData activityData;
        private int routeId;

        /// <summary>
        /// The screen reads this flag when deciding between full and compact rating, import and
        /// route views.
        /// </summary>
        public bool UseCompactViews { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            this.screen = this.GetScreen<ActivityDetailScreenBase>();
            this.routeManager = IoC.Get<RouteManager>();
            this.activityManager = IoC.Get<IActivityManager>();
            // The user is captured once here, so username, unit system and zones come from this
            // instance for the whole life of the controller.
            this.user = IoC.Get<IUserManager>().GetUser();
        }

        /// <summary>
        /// Entry point for filling the screen; data and rider must be non-null, and the activity's
        /// RouteId must resolve to a route detail, otherwise an ArgumentNullException is thrown
        /// before anything is shown.
        /// </summary>
        public void SetActivityData(ActivityData data, ActivityImportState importState, RouteRider rider,
            double trainingTime, MultiLapResultData multiLapResult = null, GroupRideResultData groupRideResult = null)
        {
            this.activityData = data ?? throw new ArgumentNullException(nameof(data));
            if (rider == null)
            {
                throw new ArgumentNullException(nameof(rider));
            }

            var route = this.routeManager.GetRouteDetail(this.activityData.RouteId);
            if (route == null)
            {
                throw new ArgumentNullException(nameof(rider), "Unable to get route from manager");
            }

            // Set before any screen setter runs, because the screen's SetRatingView and
            // SetImportState swap in compact views based on this flag.
            this.UseCompactViews = multiLapResult != null || groupRideResult != null;

            // The route's own Id is stored for the favourite and rating callbacks and for
            // filtering RouteDetailRefreshedMessage.
            this.routeId = route.Id;

            this.SetActivityTitle(route);
            this.SetActivityInfo(rider, trainingTime);
            this.SetRouteData(route);
            this.SetRating();
            this.SetZonesData(rider);
            this.SetImportState(importState);

            if (multiLapResult != null)
            {
                this.SetMultiLapResult(multiLapResult);
            }

            if (groupRideResult != null)
            {
                this.SetGroupRideResult(groupRideResult);
            }
        }

        private void SetMultiLapResult(MultiLapResultData resultData)
        {
            this.screen.SetMultiLapResult(resultData);
        }

        private void SetGroupRideResult(GroupRideResultData resultData)
        {
            this.screen.SetGroupRideResult(resultData);
        }

        private void SetActivityTitle([NotNull] RouteDetailData route)
        {
            // An activity name that is null or empty falls back to the route's name.
            this.screen.SetTitle(route.RouteInfo.CountryCode, string.IsNullOrEmpty(this.activityData.Name) ? route.RouteInfo.Name : this.activityData.Name);
        }

		private void SetRating()
		{
			this.screen.SetRatingView(this.UpdateRouteRating);
        }

        private void SetActivityInfo(RouteRider rider, double trainingTime)
        {
            // Each average is NaN when the rider has no sample buffer for that attribute, and the
            // screen receives the NaN as is.
            var avgHeartRate = GetAverageValue(rider, SydenorAttribute.HeartRate);
            var avgPower = GetAverageValue(rider, SydenorAttribute.Power);
            var avgSpeed = GetAverageValue(rider, SydenorAttribute.Speed);
            var maxAltitude = GetMaxValue(rider, SydenorAttribute.Altitude);
            var work = rider.Work;

            // Only ergo cycling and ergo running are supported; any other sport id throws
            // ArgumentOutOfRangeException.
            switch (this.activityData.SportId)
            {
                case ActivitySportId.ErgoCycling:
                    {
                        var avgCadence = GetAverageValue(rider, SydenorAttribute.Cadence);

                        this.screen.SetActivityInfoCycling(this.activityData.StartTimeUtc.ToLocalTime(), GetDifficulty(work), rider.TrainingStressScore, rider.IntensityFactor, avgHeartRate,
                            avgCadence, avgPower, avgSpeed, this.unitSystem, this.activityData.TotalTime, trainingTime, this.activityData.Distance, maxAltitude, rider.Climb, work);
                    }
                    break;
                case ActivitySportId.ErgoRunning:
                    {
                        var trainingTimeInMinutes = UnitConverter.ConvertTime(trainingTime, Unit.Second, Unit.Minute);
                        var distanceInKm = UnitConverter.ConvertLength(this.activityData.Distance, Unit.Meter, Unit.Kilometer);
                        // Pace is minutes per kilometre. For example, 1800 s of training over 6000
                        // m gives 30 / 6 = 5. A distance of zero yields NaN instead of a division
                        // by zero.
                        var avgPace = distanceInKm > 0 ? trainingTimeInMinutes / distanceInKm : double.NaN;
                        var avgCadence = GetAverageValue(rider, SydenorAttribute.Cadence);

                        this.screen.SetActivityInfoRunning(this.activityData.StartTimeUtc.ToLocalTime(), GetDifficulty(work), avgHeartRate,
                            avgCadence, avgPace, this.unitSystem, this.activityData.TotalTime, trainingTime, this.activityData.Distance, maxAltitude, rider.Climb, work);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetImportState(ActivityImportState importState)
        {
            this.screen.SetImportState(importState, this.activityData.Id, this.ShowTrainingDiary, this.Reupload);
        }

        /// <summary>
        /// Both lists stay null when the attribute has no buffer or no valid samples. Power uses
        /// the user's power zones, and any other attribute uses heart-rate zones.
        /// </summary>
        private (List<double> times, List<double> percents) GetZonesTimeAndPercent(RouteRider rider, SydenorAttribute attribute)
        {
            List<double> times = null;
            List<double> percents = null;

            var valuesBuffer = rider.GetSamplesBuffer(attribute);
            if ((valuesBuffer != null) && (valuesBuffer.ValidCount > 0))
            {
                var zones = attribute == SydenorAttribute.Power ? this.user.PowerZones : this.user.HrZones;
                times = ActivityHelper.GetTimeInZones(zones, valuesBuffer.Samples);
                percents = ActivityHelper.GetPercentTimeInZones(zones, valuesBuffer.Samples);
            }

            return (times, percents);
        }

        private void SetZonesData(RouteRider rider)
        {
            var (powerTimes, powerPercents) = this.GetZonesTimeAndPercent(rider, SydenorAttribute.Power);
            var (hrTimes, hrPercents) = this.GetZonesTimeAndPercent(rider, SydenorAttribute.HeartRate);

            this.screen.SetZones(powerTimes, powerPercents, hrTimes, hrPercents);
        }

        private void SetFavouriteRoute(bool favourite)
        {
            if (favourite)
            {
                this.routeManager.AddToFavourites(this.routeId);
            }
            else
            {
                this.routeManager.RemoveFromFavourites(this.routeId);
            }
        }

        private void UpdateRouteRating(int rating)
        {
            this.routeManager.RateRoute(this.routeId, rating);
        }

        private void SetRouteData([NotNull] RouteDetailData route)
        {
            // This returns quietly when there is no screen, which also covers refresh messages
            // that arrive before Awake has resolved one.
            if (this.screen == null)
            {
                return;
            }
   
            this.screen.SetRouteDetail(route, this.unitSystem, this.SetFavouriteRoute);
        }

        private void ShowTrainingDiary(int activityId)
        {
            UnityEngine.Application.OpenURL(SydenorUris.GetUrlForActivityDetail(this.user.Username, activityId));
        }

        private void Reupload()
        {
            this.activityManager.StartImport(this.activityData);
        }

        /// <summary>
        /// Only refreshes for the route being shown are applied, and the refreshed detail replaces
        /// the one set at start.
        /// </summary>
        public void Handle(RouteDetailRefreshedMessage message)
        {
            if (message.RouteId == this.routeId)
            {
                this.SetRouteData(message.RouteDetail);
            }
        }

        public void Handle(ActivityImportRefreshedMessage message)
        {
            // Import updates are matched by the local id, and the training-diary link then uses
            // the ActivityId carried by the message.
            if (message.LocalId != this.activityData.LocalId)
            {
                return;
            }

            this.screen.SetImportState(message.Import.State, message.ActivityId, this.ShowTrainingDiary, this.Reupload);
        }

        /// <summary>
        /// Returns the index of the first threshold greater than work / 1000. NaN gives 0, and a
        /// value at or above the last threshold gives zones.Length (10). For example, work 500000
        /// gives 500, which first falls below 681.8, so the result is 3. Negative work gives 0.
        /// </summary>
        private static int GetDifficulty(double work)
        {
            if (double.IsNaN(work))
            {
                return 0;
            }

            double[] zones =
            {
                0.0, 227.27272727272725, 454.5454545454545, 681.8181818181818, 909.090909090909,
                1136.3636363636363, 1818.181818181818, 2272.7272727272725, 2727.272727272727, 112232.72727272726
            };
            for (var i = 0; i < zones.Length; i++)
            {
                if ((work / 1000) < zones[i])
                {
                    return i;
                }
            }

            return zones.Length;
        }

        private static double GetAverageValue(RouteRider rider, SydenorAttribute attribute)
        {
            // A missing buffer yields NaN, not zero, so "no data" stays distinguishable from a
            // real zero average.
            return rider.GetSamplesBuffer(attribute)?.Average ?? double.NaN;
        }

        private static double GetMaxValue(RouteRider rider, SydenorAttribute attribute)
        {
            return rider.GetSamplesBuffer(attribute)?.Maximum ?? double.NaN;
        }
    }
}
