// Stand-in for the Sydenor API server: its events (races and group rides), seeded from data/events.json with start
// times relative to the store's creation, the riders registered to them, and the registrations of the users.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    /// <summary>An event: its JSON as the list serves it (without status and riders), the server-side fields.</summary>
    public sealed class ServerEvent
    {
        /// <summary>The time before the start in which the event is entering.</summary>
        public static readonly TimeSpan EnteringTime = TimeSpan.FromMinutes(5);

        public int Id;
        public DateTime StartUtc;
        public TimeSpan Duration;
        /// <summary>The password that registering asks for, or null.</summary>
        public string Password;
        public List<int> Registered = new List<int>();
        public JsonObject Data;

        public bool ForCycling => (bool?)Data["suitableforcycling"] ?? false;
        public bool ForRunning => (bool?)Data["suitableforrunning"] ?? false;

        /// <summary>planned, entering, running or finished at the given time.</summary>
        public string StatusAt(DateTime nowUtc) =>
            nowUtc < StartUtc - EnteringTime ? "planned" : nowUtc < StartUtc ? "entering" : nowUtc < StartUtc + Duration ? "running" : "finished";
    }

    public sealed partial class Store
    {
        // Keys of an event in events.json that the API does not serve as they are.
        static readonly string[] EventServerKeys = { "starttime_offset_minutes", "durationminutes", "password", "registeredusers" };

        readonly List<ServerEvent> events = new List<ServerEvent>();
        readonly Dictionary<int, JsonObject> riders = new Dictionary<int, JsonObject>();

        void LoadEvents(string dataDir)
        {
            var seed = Read(dataDir, "events.json");
            if (seed == null) return;
            DateTime start = DateTime.UtcNow;
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            foreach (var r in seed["riders"]?.AsArray() ?? new JsonArray())
                riders[(int)r["userid"]] = r.AsObject();
            foreach (var e in seed["events"]?.AsArray() ?? new JsonArray())
            {
                var data = new JsonObject();
                foreach (var kv in e.AsObject().Where(kv => !EventServerKeys.Contains(kv.Key)))
                    data[kv.Key] = kv.Value?.DeepClone();
                events.Add(new ServerEvent
                {
                    Id = (int)e["id"],
                    StartUtc = start.AddMinutes((double)e["starttime_offset_minutes"]),
                    Duration = TimeSpan.FromMinutes((double?)e["durationminutes"] ?? 60),
                    Password = e["password"]?.ToString(),
                    Registered = e["registeredusers"]?.AsArray().Select(id => (int)id).ToList() ?? new List<int>(),
                    Data = data,
                });
            }
        }

        public IReadOnlyList<ServerEvent> Events { get { lock (this) return events.ToList(); } }

        public ServerEvent FindEvent(int id) { lock (this) return events.FirstOrDefault(e => e.Id == id); }

        /// <summary>Whether the user is registered to the event (tests read it).</summary>
        public bool IsRegistered(int eventId, int userId) { lock (this) return FindEvent(eventId)?.Registered.Contains(userId) ?? false; }

        /// <summary>The event as the list and the details serve it, its status at the server's clock.</summary>
        internal JsonObject EventJson(ServerEvent e)
        {
            lock (this)
            {
                var o = (JsonObject)e.Data.DeepClone();
                o["status"] = e.StatusAt(DateTime.UtcNow);
                o["starttime"] = e.StartUtc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                o["passwordrequired"] = e.Password != null;
                o["registeredusers"] = new JsonArray(e.Registered.Select(id => (JsonNode)id).ToArray());
                return o;
            }
        }

        /// <summary>The events that match the filter of /multiplayer/event/list, by start time.</summary>
        internal List<ServerEvent> FindEvents(int userId, string status, bool cycling, bool running, bool userInvolved, bool? finished, int limit)
        {
            DateTime now = DateTime.UtcNow;
            lock (this)
            {
                return events.Where(e =>
                    {
                        string s = e.StatusAt(now);
                        return (status == null || status == s || status == "active" && (s == "entering" || s == "running"))
                               && (!cycling || e.ForCycling) && (!running || e.ForRunning)
                               && (!userInvolved || e.Registered.Contains(userId))
                               && (finished == null || finished == (s == "finished"));
                    })
                    .OrderBy(e => e.StartUtc).Take(limit).ToList();
            }
        }

        /// <summary>A registered rider as the details serve it: a seeded rider, or a user of the server.</summary>
        internal JsonObject RiderJson(ServerEvent e, int userId)
        {
            lock (this)
            {
                JsonObject o;
                if (riders.TryGetValue(userId, out var rider))
                {
                    o = (JsonObject)rider.DeepClone();
                }
                else
                {
                    var u = FindById(userId);
                    if (u == null) return null;
                    var p = u.ToProfileJson();
                    var birth = DateTime.TryParse((string)p["birthdate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var b) ? b : DateTime.UtcNow.AddYears(-35);
                    o = new JsonObject
                    {
                        ["userid"] = u.Id, ["username"] = u.Username, ["firstname"] = p["firstname"]?.DeepClone(), ["lastname"] = p["lastname"]?.DeepClone(),
                        ["countrycode"] = p["countryid"]?.DeepClone(), ["careerlevel_name"] = p["careerlevel"]?["name"]?.DeepClone(),
                        ["careerlevel_color"] = p["careerlevel"]?["color"]?.DeepClone(), ["ftp"] = p["ftp"]?.DeepClone(), ["age"] = DateTime.UtcNow.Year - birth.Year,
                        ["gender"] = p["sex"]?.DeepClone(), ["skincolor"] = p["skincolor"]?.DeepClone(), ["jersey_color"] = p["jersey_color"]?.DeepClone(),
                        ["jersey_id"] = p["jersey_id"]?.DeepClone(),
                    };
                }
                string s = e.StatusAt(DateTime.UtcNow);
                o["status"] = s == "running" ? "running" : s == "finished" ? "finished" : "registered";
                o["distance"] = 0;
                return o;
            }
        }

        /// <summary>Registers the user; the error message when the event is unknown, finished or the password wrong.</summary>
        internal string RegisterToEvent(int eventId, int userId, string password)
        {
            lock (this)
            {
                var e = FindEvent(eventId);
                if (e == null) return "Unknown event.";
                if (e.StatusAt(DateTime.UtcNow) == "finished") return "The event has finished.";
                if (e.Password != null && e.Password != password) return "Wrong password.";
                if (!e.Registered.Contains(userId)) e.Registered.Add(userId);
                return null;
            }
        }

        /// <summary>Unregisters the user; the error message when the event is unknown.</summary>
        internal string UnregisterFromEvent(int eventId, int userId)
        {
            lock (this)
            {
                var e = FindEvent(eventId);
                if (e == null) return "Unknown event.";
                e.Registered.Remove(userId);
                return null;
            }
        }
    }
}
