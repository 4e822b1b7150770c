/*
 * Replays a recorded activity as a rival on the route. The constructor copies each timeseries and
 * pads its start. Each update then reads speed and distance from the recording at the training
 * time since the last BackToStart, instead of using physics. Route distance follows the recorded
 * distance up to the route length. Reaching the end records FinishTime and raises
 * FinishLineCrossed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using PeldaRia.Trajectories;

using Sydenor.Backend.Activity;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Training.Riders
{
    public class VirtualRider : Rider, IRouteRider
    {
        public event Action<IRouteRider> FinishLineCrossed = a => { };

        double timeOffset;

        /// <summary>
        /// Weight comes from the recorded activity and the bike is always Road; the other profile
        /// values come from the partner data.
        /// </summary>
        public VirtualRider(VirtualPartnerData partnerData, ActivityApiData activityData, Trajectory route, SportProfile sport) : base(activityData.UserWeight, sport, BikeType.Road)
        {
            JerseyId = 0;
            Username = partnerData.UserName;
            Gender = partnerData.UserGender;
            AvatarUrl = partnerData.UserAvatarUrl;
            Ftp = partnerData.UserFtp;

            // Route must be set before PrepareSamples, which reads its length.
            Route = route;

            lapCount = 1;
            lapLength = route.Length;

            FinishTime = Double.MaxValue;

            PrepareSamples(activityData.Timeseries);
        }

        Dictionary<SydenorAttribute, List<double>> allSamples;
        int lapCount;
        double lapLength;

        public new int Id
        {
            get => riderId;
            set => riderId = value;
        }
        public Trajectory Route { get; private set; }
        public double RouteDistance { get; set; }
        public double LapDistance
        {
            get
            {
                if (lapCount > 1)
                {
                    return MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength);
                }

                return RouteDistance;
            }
        }
        public bool IsAtFinish => RouteDistance >= Route.Length;
        public double FinishTime { get; private set; }

        public int JerseyId { get; }

        public override string NameShort => Username;
        public override string NameLong => Username;

        public void BackToStart()
        {
            RouteDistance = 0.0;
            Speed = 0.0;
            timeOffset = TrainingTime;

            FinishTime = Double.MaxValue;
        }
        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }
        public void SetUserColor(Color userColor)
        {
            UserColor = userColor;
        }
        public void SetSkinColor(Color skinColor)
        {
            SkinColor = skinColor;
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (!SupportAttribute(attribute))
                return Double.NaN;

            double time = TrainingTime - timeOffset;

            // Values come from the padded series at the time since the last restart; attributes
            // absent from the recording are NaN.
            return ActivityValuesBuffer.GetValue(allSamples[attribute], time);
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            double currentSpeed = GetCurrentValue(SydenorAttribute.Speed);
            // A NaN reading keeps the previous speed or position instead of zeroing it.
            if (!Double.IsNaN(currentSpeed))
                Speed = currentSpeed;

            double routeDistance = RouteDistance;

            double currentDistance = GetCurrentValue(SydenorAttribute.Distance);
            // Clamped to the route length, so the finish check fires once per pass.
            if (!Double.IsNaN(currentDistance))
                RouteDistance = Math.Min(currentDistance, Route.Length);

            // Compares against the distance before this step, so only the step that reaches the
            // end sets FinishTime.
            if (routeDistance < Route.Length && RouteDistance >= Route.Length)
            {
                FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed(this);
            }
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return allSamples.ContainsKey(attribute);
        }

        #region Private

        void PrepareSamples(Dictionary<SydenorAttribute, List<double>> timeseries)
        {
            allSamples = new Dictionary<SydenorAttribute, List<double>>();
            foreach (var key in timeseries.Keys)
            {
                // Each series is copied, so the padding below leaves the caller's lists unchanged.
                List<double> allValues = new List<double>(timeseries[key]);
                allSamples.Add(key, allValues);
            }

            foreach (var key in allSamples.Keys)
            {
                List<double> allValues = allSamples[key];

                // Empty series get no padding.
                if (allValues == null || allValues.Count == 0)
                    continue;

                // One value is prepended to each series, shifting every recorded value one index
                // later. Speed and distance start at 0, and distance also has its last value
                // raised to the route length so the replay reaches the finish. Example with route
                // length 5000: [10, 25, 4980] becomes [0, 10, 25, 5000]. Every other attribute
                // repeats its first value.
                switch (key)
                {
                    case SydenorAttribute.Speed:
                        allValues.Insert(0, 0.0);
                        break;
                    case SydenorAttribute.Distance:
                        allValues.Insert(0, 0.0);
                        if (allValues.Last() < Route.Length)
                            allValues[allValues.Count - 1] = Route.Length;
                        break;
                    default:
                        allValues.Insert(0, allValues[0]);
                        break;
                }
            }
        }

        #endregion
    }
}
