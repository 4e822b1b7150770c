// Stand-in for the Sydenor API server: the activities of its store. A ride uploaded by /workout/import is kept as the
// user's activity (its time series by attribute id, as the ride's record holds them) with the import process that
// read it; other riders' past rides on the routes (data/routes.json "records") have their time series computed from the
// record: its duration at the record's average power and speed. Kept in memory only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Server
{
    public sealed partial class Store
    {
        /// <summary>An activity: a ride of a user, its time series by attribute id (4 power, 3 speed in m/s, 12 distance, 2 cadence).</summary>
        public sealed class Activity
        {
            public int Id, UserId, RouteId, SportId;
            public string Name, Start;
            public double Distance;
            public double Weight;
            public Dictionary<int, double[]> Series = new Dictionary<int, double[]>();
            public double Duration => Series.Values.Select(s => s.Length).DefaultIfEmpty(0).Max();
        }

        /// <summary>An import process: the activity it made, or why the ride could not be read.</summary>
        sealed class ImportProcess
        {
            public int UserId;
            public Activity Activity;
            public string Error;
            public DateTime Started;
        }

        const int PowerId = 4, SpeedId = 3, DistanceId = 12, CadenceId = 2;

        /// <summary>How long an import process is pending before it is done (or failed).</summary>
        public static readonly TimeSpan ImportTime = TimeSpan.FromSeconds(1);

        readonly List<Activity> activities = new List<Activity>();
        readonly Dictionary<string, ImportProcess> imports = new Dictionary<string, ImportProcess>();
        int nextActivityId = 9001;

        /// <summary>While set, /workout/import answers with a server error (only tests set it).</summary>
        public bool ImportsFail { get; set; }

        /// <summary>While set, the import processes that /workout/import starts fail (only tests set it).</summary>
        public bool ImportProcessesFail { get; set; }

        /// <summary>The number of /workout/import requests the server has taken.</summary>
        public int ImportRequests { get { lock (this) return importRequests; } }
        int importRequests;

        /// <summary>The activities of a user, the latest first.</summary>
        public IReadOnlyList<Activity> ActivitiesOf(int userId) { lock (this) return activities.Where(a => a.UserId == userId).Reverse().ToList(); }

        /// <summary>Starts the import of a ride: the activity read from it (null when it can't be read, with the reason); returns the process id.</summary>
        internal string StartImport(int userId, Activity activity, string error)
        {
            lock (this)
            {
                importRequests++;
                string id = Guid.NewGuid().ToString("N");
                imports[id] = new ImportProcess { UserId = userId, Activity = activity, Error = error, Started = DateTime.UtcNow };
                return id;
            }
        }

        internal void CountImportRequest() { lock (this) importRequests++; }

        /// <summary>The process's state: pending for ImportTime, then done with the stored activity, or failed. Null when unknown.</summary>
        internal (bool Completed, string Error, int ActivityId)? ImportState(string processId)
        {
            lock (this)
            {
                if (processId == null || !imports.TryGetValue(processId, out var p)) return null;
                if (DateTime.UtcNow - p.Started < ImportTime) return (false, null, 0);
                if (p.Error != null) return (true, p.Error, 0);
                if (p.Activity.Id == 0)
                {
                    p.Activity.Id = nextActivityId++;
                    activities.Add(p.Activity);
                }
                return (true, null, p.Activity.Id);
            }
        }

        /// <summary>A stored activity, or a past ride on a route (a seeded record) as an activity.</summary>
        public Activity FindActivity(int id)
        {
            lock (this)
            {
                var stored = activities.FirstOrDefault(a => a.Id == id);
                if (stored != null) return stored;
                var record = Items("records").FirstOrDefault(r => (int)r["workoutid"] == id);
                if (record == null) return null;
                var route = FindRoute((int)record["routeid"]);
                int seconds = (int)((long)record["duration"] / 1000);
                double speed = User.Num(route["length"]) / seconds; // m/s
                return new Activity
                {
                    Id = id, UserId = (int)record["userid"], RouteId = (int)record["routeid"], SportId = 19, Name = route["name"].ToString(),
                    Weight = User.Num(record["userweight"]), Distance = User.Num(route["length"]),
                    Series =
                    {
                        [PowerId] = Enumerable.Repeat(User.Num(record["poweravg"]), seconds).ToArray(),
                        [SpeedId] = Enumerable.Repeat(speed, seconds).ToArray(),
                        [DistanceId] = Enumerable.Range(1, seconds).Select(s => Math.Round(s * speed, 1)).ToArray(),
                        [CadenceId] = Enumerable.Repeat(85.0, seconds).ToArray(),
                    },
                };
            }
        }
    }
}
