/*
 * Event data extended with group-ride settings: mode, duration, distance, leader and the
 * magnet-mode spline and teleport gap. The constructor copies the base event fields from an
 * existing EventData one by one. The added group-ride fields stay at their defaults, so callers
 * set them after construction. Collection-valued fields are assigned by reference rather than
 * cloned.
 */
using System.Collections.Generic;

using Sydenor.Backend.Event;
using System;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Version of EventData with Mode properties
    /// </summary>
    public class GroupRideData : EventData
    {
        public GroupRideMode Mode;
        public int DurationSeconds;
        public int DistanceMeters;
        public int LeaderId;
        /// <summary>
        /// Pairs of doubles forming the spline points; null until set.
        /// </summary>
        public List<KeyValuePair<double, double>> MagnetModeSpline;
        public double MagnetModeTeleportGap;

        public GroupRideData(EventData eventData)
        {
            this.Id = eventData.Id;
            this.Name = eventData.Name;
            this.Status = eventData.Status;
            this.RouteId = eventData.RouteId;
            this.RouteProfileUrl = eventData.RouteProfileUrl;
            this.Distance = eventData.Distance;
            this.StartTimeUtc = eventData.StartTimeUtc;
            this.OwnerName = eventData.OwnerName;
            this.OwnerAvatarUrl = eventData.OwnerAvatarUrl;
            this.Capacity = eventData.Capacity;
            this.SmartTrainersOnly = eventData.SmartTrainersOnly;
            this.PasswordRequired = eventData.PasswordRequired;
            this.IsExclusive = eventData.IsExclusive;
            this.Drafting = eventData.Drafting;
            this.Laps = eventData.Laps;
            this.RacerIds = eventData.RacerIds;
            this.AllowedLateStartSeconds = eventData.AllowedLateStartSeconds;
            this.FreeAccess = eventData.FreeAccess;
            this.ExternalRegistrationUrl = eventData.ExternalRegistrationUrl;
            this.SuitableForRunning = eventData.SuitableForRunning;
            this.SuitableForCycling = eventData.SuitableForCycling;
            this.Racers = eventData.Racers;
            this.IsMultiLap = eventData.IsMultiLap;
            this.Type = eventData.Type;
        }
    }
}
