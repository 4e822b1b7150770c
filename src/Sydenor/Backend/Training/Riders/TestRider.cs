/*
 * Simulates a rider from prepared power and cadence samples instead of devices. Samples are looked
 * up by training time measured from the last BackToStart. Speed comes from the physics model for
 * cycling and is recomputed only on selected updates; running gives speed 0. Each update in which
 * training time advances moves the rider by speed times elapsed training time, clamped to the
 * route length. Reaching the end records FinishTime and raises FinishLineCrossed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Sydenor.Backend.Route;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Training.Drafting;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Training.Riders
{
    public class TestRider : Rider, IRouteRider
    {
        /// <summary>
        /// A no-op handler is attached, so raising the event needs no null check.
        /// </summary>
        public event Action<IRouteRider> FinishLineCrossed = a => { };

        public int SpeedUpdateRate { get; set; } = 1;

        /// <summary>
        /// Training time at the last BackToStart. Sample lookups subtract it so playback restarts
        /// from zero.
        /// </summary>
        double timeOffset;

        Dictionary<SydenorAttribute, TestRiderSamples> allSamples;
        int lapCount;
        double lapLength;

        /// <summary>
        /// Weight is fixed at 75 and Ftp at 200, and a missing user name becomes "Test Rider".
        /// </summary>
        public TestRider(TestRiderData data, PeldaRia.Trajectories.Trajectory route, SportProfile sport) : base(75.0, sport, data.BikeType)
        {
            UserId = data.UserId;
            JerseyId = 1;
            Username = data.UserName ?? "Test Rider";
            Gender = data.Gender;
            CountryCode = data.CountryCode;
            AvatarUrl = null;
            UserColor = data.UserColor;
            SkinColor = data.SkinColor;
            Ftp = 200;

            Route = route;

            RealityLevel = 1;
            DraftingParameter = 0;
            RouteDistance = data.RouteDistance;

            lapCount = 1;
            // The rider has one lap the length of the route until SetMultiLap changes it.
            lapLength = route.Length;

            FinishTime = Double.MaxValue;

            PrepareSamples(data);
        }

        /// <summary>
        /// Hides Rider.Id with a settable version over the same riderId field, so both report the
        /// same value.
        /// </summary>
        public new int Id
        {
            get => riderId;
            set => riderId = value;
        }
        public PeldaRia.Trajectories.Trajectory Route { get; }
        public double RouteDistance { get; set; }
        public double LapDistance
        {
            get
            {
                if (lapCount <= 1)
                    return RouteDistance;

                // Used only when there is more than one lap; with a single lap the route distance
                // is already the lap distance.
                return MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength);
            }
        }
        public bool IsAtFinish => RouteDistance >= Route.Length;
        public double FinishTime { get; private set; }

        public int JerseyId { get; private set; }
        public double RealityLevel { get; }
        public double DraftingParameter { get; }

        public override string NameShort => Username;
        public override string NameLong => Username;

        public void SetJersey(int index)
        {
            JerseyId = index;
        }

        /// <summary>
        /// Also resets FinishTime, so the finish can be crossed and reported again.
        /// </summary>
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
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Speed)
            {
                return Speed;
            }

            if (!SupportAttribute(attribute))
                return Double.NaN;

            double time = TrainingTime - timeOffset;

            // Speed is the rider's own value. Power and Cadence come from their sample series at
            // the time since the last restart, and any attribute without samples is NaN.
            return allSamples[attribute].GetValue(time, true);
        }

        long updateCounter;

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // Counted before the pause check, so calls while paused still advance the update
            // schedule.
            updateCounter++;

            if (deltaTrainingTime <= 0.0)
                return;

            // The first update always computes speed; later ones compute it only when
            // updateCounter plus Id is a multiple of SpeedUpdateRate. With rate 3, Id 2 recomputes
            // at counts 1, 4 and 7, and Id 0 at counts 1, 3 and 6. SpeedUpdateRate must be
            // positive, because 0 makes the modulo throw.
            if (updateCounter <= 1 || ((updateCounter + Id) % SpeedUpdateRate) == 0)
            {
                if (Sport == SportProfile.Cycling)
                {
                    double currentWatt = GetCurrentValue(SydenorAttribute.Power);
                    // Missing power, for example after SetSamples with null, counts as zero watts.
                    if (double.IsNaN(currentWatt))
                        currentWatt = 0.0;
                    
                    double slope = Route.GetSlope(RouteDistance);

                    if (slope > 0.0)
                        slope *= RealityLevel;

                    Speed = PhysicalModel.CalculateSpeed(Speed, currentWatt, slope, DraftingParameter, deltaTime);
                }
                else if (Sport == SportProfile.Running)
                {

                    Speed = CalculateCurrentSpeedRunning();
                }
            }

            double routeDistance = Route.Length;
            double lastDistance = RouteDistance;

            double deltaDistance = Speed * deltaTrainingTime;

            RouteDistance += deltaDistance;
            // Clamped to the route end, so the crossing check below fires only on the step that
            // reaches it.
            RouteDistance = Math.Min(RouteDistance, routeDistance);

            if (lastDistance < routeDistance && RouteDistance >= routeDistance)
            {
                FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed(this);
            }
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return allSamples.ContainsKey(attribute);
        }

        public void SetSamples(SydenorAttribute attribute, TestRiderSamples samples)
        {
            // Null removes the series, which makes the attribute unsupported and its value NaN.
            if (samples != null)
            {
                allSamples[attribute] = samples;
            }
            else
            {
                allSamples.Remove(attribute);
            }
        }

        void PrepareSamples(TestRiderData data)
        {
            allSamples = new Dictionary<SydenorAttribute, TestRiderSamples>();

            if (data.PowerSamples != null)
                allSamples.Add(SydenorAttribute.Power, data.PowerSamples);

            if (data.CadenceSamples != null)
                allSamples.Add(SydenorAttribute.Cadence, data.CadenceSamples);
        }

        /// <summary>
        /// Always 0, so running test riders stay in place.
        /// </summary>
        double CalculateCurrentSpeedRunning()
        {
            return 0.0;
        }
    }
}
