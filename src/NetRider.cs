/*
 * Represents another rider whose state comes only from network messages and is extrapolated
 * between them. UpdateWithNetworkInfo copies profile and display data. UpdateWithNetworkData
 * stores runtime samples outside a race, UpdateWithNetworkEventData stores them in an online race
 * and UpdateWithFinishTime applies a finish split. On each step, UpdateCurrentValues uses the
 * newest sample while it is younger than the validity window to work out speed and the distance to
 * move. It nudges the position toward the reported distance, or jumps when the error is large,
 * then caps at the route end and raises FinishLineCrossed. UpdateExpectedDataRate chooses between
 * the high-rate and low-rate validity windows.
 */
using System;
using MPCommon.Messages;
using Sydenor.Backend.Network;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Trajectories;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using MathD = Mapbox.Utils.Mathd;
using PeldaRia.Maths;
using UnityEngine.Rendering;

namespace Sydenor.Backend.Training.Riders
{
    public class NetRider : Rider, IRouteRider
    {
        public event Action<IRouteRider> FinishLineCrossed = a => { };

        /// <summary>
        /// A distance error above 25 makes UpdateCurrentValues move by the whole error in one step
        /// instead of by speed.
        /// </summary>
        private const double MaximalDistanceError = 25.0;
        /// <summary>
        /// Smaller errors are worked off by adding error divided by 2.5 to the speed, so being 5
        /// behind adds 2.
        /// </summary>
        private const double MinimizingDistanceErrorInterval = 2.5;

        private RiderRuntimeData riderData;
        private TimeSpan riderDataTimestamp;
        private double riderDataDeltaTime;
        private bool onlineRace;
        private double timeSinceOnlineRaceStart;
        /// <summary>
        /// Set at construction, so TimeSinceLastNetworkUpdate counts from creation until the first
        /// message arrives.
        /// </summary>
        private TimeSpan networkUpdateTimestamp = Clock.Now;

        private bool ForceLowRateValidTime;
        private string nameShort;
        private string nameLong;
        private int lapCount;
        private double lapLength;

        public NetRider(int userId, Trajectory route, SportProfile sport, NetworkRuntimeDataUpdatePeriod runtimeDataUpdatePeriod) 
            : base(75.0, sport, BikeType.Unspecified)
        {
            UserId = userId;
            Route = route;
            lapCount = 1;
            lapLength = route.Length;
            FinishTime = double.MaxValue;

            RuntimeDataUpdatePeriod = runtimeDataUpdatePeriod;
        }

        private NetworkRuntimeDataUpdatePeriod RuntimeDataUpdatePeriod { get; }

        private bool HighFrequencyUpdates { get; set; }

        /// <summary>
        /// Five high-rate periods; the low-rate window is the larger of that and three low-rate
        /// periods, so periods of 0.2 and 2 give windows of 1.0 and 6.
        /// </summary>
        private double HfDataValidTime => RuntimeDataUpdatePeriod.HighRatePeriod * 5;

        private double LfDataValidTime => Math.Max(HfDataValidTime,
            RuntimeDataUpdatePeriod.LowRatePeriod * 3);

        /// <summary>
        /// The short window applies only with high-frequency updates and when the low-rate window
        /// is not forced.
        /// </summary>
        private double DataValidTime => HighFrequencyUpdates && !ForceLowRateValidTime
            ? HfDataValidTime
            : LfDataValidTime;

        public int Id
        {
            get => riderId;
            set => riderId = value;
        }

        public PeldaRia.Trajectories.Trajectory Route { get; }
        public double RouteDistance { get; set; }
        public double LapDistance => lapCount > 1
            ? RouteDistance.GetLapDistance(lapLength)
            : RouteDistance;
        public bool IsAtFinish => Status == RiderStatus.Finished || RouteDistance >= Route.Length;
        public double FinishTime { get; private set; }
        public int JerseyId { get; private set; }

        public override string NameLong => nameLong;

        public override string NameShort => nameShort;

        /// <summary>
        /// MagnetRealityCalculator checks this to skip a rider who has sent no runtime data yet.
        /// </summary>
        public bool ReceivedRuntimeData => riderData != null;

        /// <summary>
        /// With no runtime data, the status reads as Prepared.
        /// </summary>
        public RiderStatus Status => (RiderStatus?) riderData?.Status ?? RiderStatus.Prepared;

        public TimeSpan TimeSinceLastNetworkUpdate => Clock.Since(networkUpdateTimestamp);

        private double Power
        {
            get
            {
                if (riderData == null)
                {
                    return double.NaN;
                }

                // Power always uses the high-rate window, whatever the current update mode, and is
                // NaN once the sample is older.
                var validInterval = Clock.SecondsSince(riderDataTimestamp) <= HfDataValidTime;

                return validInterval
                    ? riderData.Power
                    : double.NaN;
            }
        }

        public BikeType BikeType
        {
            get => base.BikeType;
            // The setter writes only to PhysicalModel and does nothing when there is none.
            private set
            {
               if (PhysicalModel != null)
                    PhysicalModel.BikeType = value;
            }
        }

        private double Cadence
        {
            get
            {
                if (riderData == null)
                {
                    return double.NaN;
                }

                var validInterval = Clock.SecondsSince(riderDataTimestamp) <= HfDataValidTime;

                if (!validInterval)
                {
                    return double.NaN;
                }

                // A CadenceInner of 255 is treated as no reading and returned as NaN.
                var invalidValue = riderData.CadenceInner == 255;

                if (invalidValue)
                {
                    return double.NaN;
                }

                return riderData.CadenceInner;
            }
        }

        /// <summary>
        /// Does nothing, so a network rider's position changes only through network updates and
        /// UpdateCurrentValues.
        /// </summary>
        public void BackToStart()
        {
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        public void UpdateWithNetworkInfo(RiderInfo info, bool showRealName)
        {
            networkUpdateTimestamp = Clock.Now;

            AvatarUrl = info.AvatarUrl;
            UserColor = GetColorFromMPColor(info.Color);
            SkinColor = GetColorFromMPColor(info.ColorSkin);
            JerseyId = info.JerseyId;
            BikeType = ((byte) info.BikeId).SafeConvert(false);
            Ftp = info.Ftp;
            Weight = info.Weight;
            Username = info.Username;
            Gender = info.Gender == 0 ? UserGender.Male : UserGender.Female;
            CountryCode = info.CountryCode;
            Team = info.Team;

            // With showRealName, both names are built by RiderNameFormatter; otherwise both are
            // the username.
            if (showRealName)
            {
                nameShort = RiderNameFormatter.FormatName(RiderDisplayStyle.NameShort, info.Username,
                    info.Firstname, info.Lastname);

                nameLong = RiderNameFormatter.FormatName(RiderDisplayStyle.NameLong, info.Username,
                    info.Firstname, info.Lastname);
            }
            else
            {
                nameShort = info.Username;
                nameLong = info.Username;
            }
        }

        public void UpdateWithFinishTime(SplitResult finishSplit)
        {
            // Splits for other riders are ignored entirely, including the timestamp refresh.
            if (UserId != finishSplit.RiderId)
            {
                return;
            }

            networkUpdateTimestamp = Clock.Now;

            if (riderData == null)
            {
                // Creating runtime data here makes ReceivedRuntimeData true even before any
                // runtime sample.
                riderData = new RiderRuntimeData();
            }

            riderData.Time = finishSplit.Time;

            // Only in an online race does a split mark the rider finished and move them to the
            // route end.
            if (onlineRace)
            {
                riderData.Status = RiderStatus.Finished;
                FinishTime = finishSplit.Time;
                RouteDistance = Route.Length;
            }
        }

        public void UpdateWithNetworkData(RiderRuntimeData data)
        {
            networkUpdateTimestamp = Clock.Now;

            // Each sample replaces the previous one with no ordering check; the sample time is
            // scaled by 0.001 so GetCurrentRiderDataDeltaTime can add seconds to it.
            onlineRace = false;

            riderData = data;

            riderDataTimestamp = Clock.Now;
            riderDataDeltaTime = 0.001 * data.Time;
        }

        public void UpdateWithNetworkEventData(RiderRuntimeData data, double timeSinceStart)
        {
            networkUpdateTimestamp = Clock.Now;

            onlineRace = true;
            timeSinceOnlineRaceStart = timeSinceStart;

            // While running, a packet no newer than the stored one is dropped, so late packets
            // cannot move the rider back.
            if (riderData != null && data.Time <= riderData.Time && data.Status == RiderStatus.Running)
            {
                return;
            }

            if (riderData == null)
            {
                // The first packet places the rider directly at the reported distance instead of
                // extrapolating from 0.
                RouteDistance = data.Distance;
            }

            riderData = data;

            // NOTE: Don't subtract Time here, the unit is different
            riderDataTimestamp = Clock.Now;
            // A race clock of 100 and a sample Time of 98000 give 2, so the sample is treated as
            // already 2 old when it arrives.
            riderDataDeltaTime = timeSinceStart - 0.001 * riderData.Time;

            if (IsAtFinish)
            {
                FinishTime = riderData.Time;
            }
        }

        public void UpdateExpectedDataRate(IRouteRider mainRider)
        {
            // Netrank is a zero based enumeration, -1 is when rider didn't passed yet
            if (NetRank == -1 || mainRider.NetRank == -1 || RuntimeDataUpdatePeriod.DataCountPerPacket <= 0)
            {
                HighFrequencyUpdates = false;
                return;
            }

            // In an online race the high rate is always used, but the low-rate window is forced
            // while the main rider is under 500 along the route.
            if (onlineRace)
            {
                HighFrequencyUpdates = true;
                ForceLowRateValidTime = mainRider.RouteDistance < 500;
            }
            else
            {
                // Otherwise the high rate applies when ranks differ by less than the per-packet
                // count: with a count of 5, ranks 3 and 7 differ by 4, so the high rate is used.
                HighFrequencyUpdates = Math.Abs(NetRank - mainRider.NetRank) < RuntimeDataUpdatePeriod.DataCountPerPacket;
            }
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            // Distance is not listed, although GetCurrentValue answers it with RouteDistance.
            return attribute == SydenorAttribute.Speed || attribute == SydenorAttribute.Power ||
                   attribute == SydenorAttribute.Cadence;
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Cadence:
                    return Cadence;
                case SydenorAttribute.Speed:
                    return Speed;
                case SydenorAttribute.Power:
                    return Power;
                case SydenorAttribute.Distance:
                    return RouteDistance;
            }

            return double.NaN;
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // A non-positive step or missing data leaves speed and position untouched.
            if (deltaTime <= 0)
                return;

            if (riderData == null)
                return;

            var speed = 0.0;
            var distance = 0.0;
            var correctSpeedUsingDistance = false;

            var currentRiderDataDeltaTime = GetCurrentRiderDataDeltaTime();
            var intervalMaximum = DataValidTime;
            
            // Once the sample is older than the window, speed and distance stay 0, so the rider
            // stops where they are.
            if (currentRiderDataDeltaTime < intervalMaximum)
            {
                if (riderData.Status == RiderStatus.Prepared && onlineRace)
                {
                    // We are at online race, but the current rider has not started yet
                    if ((timeSinceOnlineRaceStart + Clock.SecondsSince(riderDataTimestamp)) > 0)
                    {
                        speed = EstimateSpeedFromWatts(currentRiderDataDeltaTime);
                    }
                    else
                    {
                        speed = 0;
                    }
                }
                else
                {
                    speed = GetRuntimeDataSpeed();
                    distance = GetEstimatedDistance(speed, intervalMaximum) - RouteDistance;

                    if (onlineRace)
                    {
                        // In a race, only a rider who is behind is jumped forward; outside a race,
                        // an error in either direction triggers the jump.
                        correctSpeedUsingDistance = distance > MaximalDistanceError;
                    }
                    else
                    {
                        correctSpeedUsingDistance = Math.Abs(distance) > MaximalDistanceError;
                    }

                    // Small errors are corrected through speed only with high-frequency updates;
                    // at the low rate, speed is the reported speed alone.
                    if (HighFrequencyUpdates && !correctSpeedUsingDistance)
                    {
                        var correctionFactor = distance / MinimizingDistanceErrorInterval;
                        speed += correctionFactor;
                    }
                }
            }

            // Clamping keeps a negative correction from reversing the rider and bounds speed at
            // 20.
            Speed = MathD.Clamp(speed, 0.0, 20.0);

            var previousRouteDistance = RouteDistance;
            // A jump applies the whole error in one step; otherwise the rider moves by speed times
            // the step.
            distance = correctSpeedUsingDistance ? distance : Speed * deltaTime;

            RouteDistance += distance;

            RouteDistance = Math.Min(RouteDistance, Route.Length);

            if (previousRouteDistance < Route.Length && RouteDistance >= Route.Length)
            {
                // The finish time is taken from the local clock only in an online race, but the
                // event is raised in both cases.
                if (onlineRace)
                    FinishTime = TrainingTime + StartTimeOffset;

                FinishLineCrossed(this);
            }
        }

        /// <summary>
        /// For a running rider, the reported distance is extended by speed times sample age,
        /// clamped to 0 to maxInterval: 1000 plus 10 times 0.5 gives 1005.
        /// </summary>
        private double GetEstimatedDistance(double speed, double maxInterval)
        {
            if (riderData == null)
            {
                return 0;
            }
            else if (riderData.Status == RiderStatus.Prepared)
            {
                return 0.0;
            }
            else if (riderData.Status == RiderStatus.Paused)
            {
                // Paused and unlisted statuses stay at the reported distance; Prepared counts as
                // 0.
                return riderData.Distance;
            }
            else if (riderData.Status == RiderStatus.Finished)
            {
                // NOTE: Riders that are finished are completed in distance, no need to play catch up
                return Route.Length;
            }
            else if (riderData.Status == RiderStatus.Running)
            {
                var deltaTime = VTMath.Clamp(GetCurrentRiderDataDeltaTime(), 0, maxInterval);
                var distance = deltaTime * speed;
                return riderData.Distance + Math.Max(0, distance);
            }
            else
            {
                return riderData.Distance;
            }
        }

        private double GetRuntimeDataSpeed()
        {
            // Speed comes only from running samples and is clamped to 0 to 20.
            return riderData == null || riderData.Status != RiderStatus.Running
                ? 0.0
                : VTMath.Clamp((double) riderData.Speed, 0.0, 20.0);
        }

        private double GetCurrentRiderDataDeltaTime()
        {
            // The sample's age is its stored offset plus the seconds since it arrived, or 0
            // without data.
            return riderData != null ? riderDataDeltaTime + Clock.SecondsSince(riderDataTimestamp) : 0.0;
        }

        private double EstimateSpeedFromWatts(double deltaTime)
        {
            if (PhysicalModel != null)
            {
                var power = Power;

                if (double.IsNaN(power))
                {
                    // Missing or stale power counts as zero, so the model still gives a coasting
                    // speed from the slope.
                    power = 0;
                }

                var slope = Route.GetSlope(RouteDistance);
                return PhysicalModel.CalculateSpeed(Speed, power, slope, 0.0, deltaTime, 1.0);
            }

            // Fake speed emulation
            return 2.0;
        }

        private static Color GetColorFromMPColor(MPColor c)
        {
            // MPColor channels are scaled from 0 to 255 into 0 to 1; the three-argument Color
            // constructor leaves alpha at 1.
            return new Color(c.R / 255f, c.G / 255f, c.B / 255f);
        }
    }
}
