/*
 * Holds the client-side model of a race or group ride, extension helpers that answer registration
 * and sport questions about it, and the factory that builds it from parsed JSON dictionaries.
 * ParseEvent maps one flat event object. The detail parsers wrap it, reading the event from a
 * nested object and the rider list from a sibling array, and GroupRideData adds ride-specific
 * fields. Unknown status strings fall back to Unknown values, while unknown type or group ride
 * mode strings throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using SportProfile = Sydenor.Backend.User.Settings.SportProfile;

namespace Sydenor.Backend.Event {
    public class EventData {

        public int Id;
        public string Name;
        public EventStatus Status;
        public int RouteId;
        public string RouteProfileUrl;
        public double Distance;
        public DateTime StartTimeUtc;
        public string OwnerName;
        public string OwnerAvatarUrl;
        public int Capacity;
        public bool SmartTrainersOnly;
        public bool PasswordRequired;
        public bool IsExclusive;
        public bool Drafting;
        public int Laps;
        /// <summary>
        /// Ids of registered users. EventManager.Register and Unregister edit this list after a
        /// successful request, and IsUserRegistered reads it, so it must not be null when those
        /// run.
        /// </summary>
        public List<int> RacerIds;
        /// <summary>
        /// 30 * 60 = 1800 seconds. ParseEvent passes it as the fallback when "latestartseconds" is
        /// absent.
        /// </summary>
        public const int DefaultAllowedLateStartSecond = 30 * 60;
        public int AllowedLateStartSeconds;
        public bool FreeAccess;
        public string ExternalRegistrationUrl;

        public bool SuitableForRunning;
        public bool SuitableForCycling;

        /// <summary>
        /// Filled only by the detail parsers; the list parser leaves it null.
        /// </summary>
        public List<EventRiderData> Racers;
        
        /// <summary>
        /// Consists of more than one lap.
        /// </summary>
        public bool IsMultiLap;
        
        public EventType Type;
    }

    public static class EventDataExtension {
        /// <summary>
        /// Looks only at the local RacerIds list, so the answer reflects the last parse or
        /// Register/Unregister call.
        /// </summary>
        public static bool IsUserRegistered(this EventData thiz, int userId) {
            return thiz.RacerIds.Contains(userId);
        }

        public static bool IsInAppRegistrationPossible(this EventData thiz) {
            return !thiz.IsExternal();
        }

        /// <summary>
        /// Uses ?., so a null event and an empty URL both count as not external, and
        /// IsInAppRegistrationPossible returns true for either.
        /// </summary>
        public static bool IsExternal(this EventData thiz) {
            return !string.IsNullOrEmpty(thiz?.ExternalRegistrationUrl);
        }
        
        /// <summary>
        /// Profiles other than Cycling and Running are treated as suitable for every event.
        /// </summary>
        public static bool IsSuitableForSport(this EventData thiz, SportProfile profile) {
            switch (profile) {
                case SportProfile.Cycling: return thiz.SuitableForCycling; 
                case SportProfile.Running: return thiz.SuitableForRunning; 
                default: return true;
            }
        }
    }
    
    public static class EventDataFactory {
        public static List<EventData> ParseEvents(IList<object> jsonArray) {
            return jsonArray.ParseList(ParseEvent);
        }

        /// <summary>
        /// Maps one event object field by field. Status never throws because unknown strings become
        /// Unknown. ParseEventType, however, throws ArgumentOutOfRangeException for any type other
        /// than "race" or "groupride", and that exception propagates out of this parse.
        /// </summary>
        private static EventData ParseEvent(IDictionary<string, object> json) {
            return new EventData {
                Id = json.GetInt("id"),
                Name = json.GetString("name"),
                Status = ParseEventStatus(json.GetString("status")),
                RouteId = json.GetInt("routeid"),
                RouteProfileUrl = json.GetString("routeprofile"),
                Distance = json.GetDouble("distance"),
                StartTimeUtc = json.GetDateTimeUtc("starttime"),
                OwnerName = json.GetString("owner"),
                OwnerAvatarUrl = json.GetString("owneravatar"),
                Capacity = json.GetInt("capacity"),
                SmartTrainersOnly = json.GetBool("devicefilter"),
                PasswordRequired = json.GetBool("passwordrequired"),
                IsExclusive = json.GetBool("isexclusive"),
                IsMultiLap =  json.GetBool("multilap"),
                Laps = json.GetInt("lapscount"),
                Drafting = json.GetBool("isdrafting"),
                RacerIds = JsonConvertor.ParseList<object, int>(json.GetJsonArray("registeredusers"), JsonConvertor.ParseInt),
                AllowedLateStartSeconds = json.GetInt("latestartseconds", EventData.DefaultAllowedLateStartSecond),
                FreeAccess = json.GetBool("isfree"),
                ExternalRegistrationUrl = json.GetString("externalregistrationurl"),
                SuitableForCycling = json.GetBool("suitableforcycling"),
                SuitableForRunning = json.GetBool("suitableforrunning"),
                Type = ParseEventType(json.GetString("type")),
            };
        }

        /// <summary>
        /// The event fields sit under "onlinerace", while "racers" sits beside it at the top level
        /// of the response.
        /// </summary>
        public static EventData ParseOnlineRaceDetail(IDictionary<string, object> json) {
            var eventData = ParseEvent(json.GetJsonObject("onlinerace"));
            eventData.Racers = json.GetJsonArray("racers").ParseList(ParseOnlineRaceRiderData);
            return eventData;
        }

        /// <summary>
        /// The event fields and the ride-specific fields both come from the nested "event" object,
        /// while participants come from the top level. A missing "teleportgap" is read as 60
        /// through the default argument.
        /// </summary>
        public static GroupRideData ParseGroupRideDetail(IDictionary<string, object> json) {
            var groupRideJson = json.GetJsonObject("event");
            return new GroupRideData(ParseEvent(groupRideJson)) {
                DistanceMeters = groupRideJson.GetInt("distancemeters"),
                DurationSeconds = groupRideJson.GetInt("durationseconds"),
                Mode = ParseGroupRideMode(groupRideJson.GetString("mode")),
                Racers = json.GetJsonArray("participants").ParseList(ParseOnlineRaceRiderData),
                LeaderId = groupRideJson.GetInt("leader_id"),
                MagnetModeSpline = groupRideJson.GetJsonArray("magnetspline").ParseList(ParseSplineData),
                MagnetModeTeleportGap = groupRideJson.GetDouble("teleportgap", defVal: 60),
            };
        }

        /// <summary>
        /// Each spline point becomes a KeyValuePair with x as key and y as value, so the list keeps
        /// point order and allows repeated x values.
        /// </summary>
        private static KeyValuePair<double, double> ParseSplineData(IDictionary<string, object> splineData) {
            return new KeyValuePair<double, double>(
                splineData.GetDouble("x"),
                splineData.GetDouble("y")
            );
        }


        /// <summary>
        /// Used for both online race racers and group ride participants. Missing skin or jersey
        /// color strings fall back to the same fixed default via ??.
        /// </summary>
        private static EventRiderData ParseOnlineRaceRiderData(IDictionary<string, object> json) {
            return new EventRiderData {
                UserId = json.GetInt("userid"),
                Name = json.GetString("username"),
                FirstName = json.GetString("firstname"),
                LastName = json.GetString("lastname"),
                TeamName = json.GetString("team"),
                AvatarUrl = json.GetString("avatar"),
                Status = ParseEventRiderStatus(json.GetString("status")),
                CountryCode = json.GetString("countrycode"),
                CarrerLevelName = json.GetString("careerlevel_name"),
                CarrerLevelColor = json.GetString("careerlevel_color"),
                Distance = json.GetDouble("distance"),
                Ftp = json.GetInt("ftp"),
                Age = json.GetInt("age"),
                Gender = UserDataFactory.ParseGender(json.GetString("gender")),
                SkinColor = json.GetString("skincolor") ?? "E0AB69",
                JerseyColor = json.GetString("jersey_color") ?? "E0AB69",
                JerseyId = json.GetInt("jersey_id"),
                CareerlevelLogoHorizontal = json.GetString("careerlevel_logo_horizontal")
            };
        }

        /// <summary>
        /// Only "reality" and "magnet" are accepted; anything else, including null, reaches the
        /// throw.
        /// </summary>
        private static GroupRideMode ParseGroupRideMode(string strMode) {
            switch (strMode) {
                case "reality": return GroupRideMode.Reality;
                case "magnet": return GroupRideMode.Magnet;
            }
            throw new ArgumentOutOfRangeException("Unexpected event mode: " + strMode);
        }

        /// <summary>
        /// Throws for null or for any string other than "race" and "groupride".
        /// </summary>
        private static EventType ParseEventType(string strType) {
            switch (strType) {
                case "race": return EventType.Race;
                case "groupride": return EventType.GroupRide;
            }
            throw new ArgumentOutOfRangeException("Unexpected event type: " + strType);
        }

        /// <summary>
        /// Null or unrecognized status strings map to EventStatus.Unknown instead of throwing.
        /// </summary>
        private static EventStatus ParseEventStatus(string strStatus) {
            switch (strStatus) {
                case "planned": return EventStatus.Planned;
                case "entering": return EventStatus.Entering;
                case "running": return EventStatus.Running;
                case "finished": return EventStatus.Finished;
            }
            return EventStatus.Unknown;
        }
        
        /// <summary>
        /// Same fallback as ParseEventStatus: anything outside the six listed strings becomes
        /// Unknown.
        /// </summary>
        private static EventRiderStatus ParseEventRiderStatus(string strStatus) {
            switch (strStatus) {
                case "registered": return EventRiderStatus.Registered;
                case "waiting": return EventRiderStatus.Waiting;
                case "running": return EventRiderStatus.Running;
                case "finished": return EventRiderStatus.Finished;
                case "dnf": return EventRiderStatus.Dnf;
                case "dns": return EventRiderStatus.Dns;
            }
            return EventRiderStatus.Unknown;
        }
    }
}
