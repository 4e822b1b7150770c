// Stand-in for the Sydenor API server: the workouts of its store (workout categories, the workouts with their segments
// and instructions, the users' own workouts, favourites and efforts, TrainingPeaks connections and workouts of the day),
// seeded from data/workouts.json. Own workouts (imported files and TrainingPeaks imports) and favourites are kept in the
// store (and in the state file, where one is named).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    public sealed partial class Store
    {
        JsonObject workoutSeed = new JsonObject();
        readonly List<JsonObject> workouts = new List<JsonObject>();
        readonly HashSet<(int User, int Workout)> favouriteWorkouts = new HashSet<(int, int)>();
        readonly HashSet<int> trainingPeaksUsers = new HashSet<int>();

        void LoadWorkouts(string dataDir, JsonObject state)
        {
            workoutSeed = Read(dataDir, "workouts.json")?.AsObject() ?? workoutSeed;
            var saved = state?["workouts"] as JsonObject;
            foreach (var w in WorkoutSeed("workouts").Where(w => saved == null || w["ownerid"] == null))
                workouts.Add(Expand(w));
            foreach (var u in workoutSeed["trainingpeaks"]?["connected"]?.AsArray() ?? new JsonArray()) trainingPeaksUsers.Add((int)u);
            if (saved == null) return;
            foreach (var w in saved["own"].AsArray()) workouts.Add((JsonObject)w.DeepClone());
            foreach (var f in saved["favourites"].AsArray()) favouriteWorkouts.Add(((int)f[0], (int)f[1]));
        }

        JsonObject WorkoutState() => new JsonObject
        {
            ["own"] = new JsonArray(workouts.Where(w => w["ownerid"] != null).Select(w => w.DeepClone()).ToArray()),
            ["favourites"] = new JsonArray(favouriteWorkouts.Select(f => (JsonNode)new JsonArray(f.User, f.Workout)).ToArray()),
        };

        IEnumerable<JsonObject> WorkoutSeed(string key) => (workoutSeed[key]?.AsArray() ?? new JsonArray()).Select(n => n.AsObject());

        // A seed workout with its [duration, value] segments and [time, showtime, text] instructions as the API gives them.
        static JsonObject Expand(JsonObject seed)
        {
            var w = (JsonObject)seed.DeepClone();
            w["segments"] = Segments(seed["segments"].AsArray().Select(s => (User.Num(s[0]), User.Num(s[1]), User.Num(s[1]))));
            w["instructions"] = new JsonArray((seed["instructions"]?.AsArray() ?? new JsonArray()).Select((n, i) => (JsonNode)new JsonObject
            {
                ["id"] = i + 1, ["timefromstart"] = n[0].DeepClone(), ["showtime"] = n[1].DeepClone(), ["text"] = n[2].DeepClone(),
            }).ToArray());
            return w;
        }

        /// <summary>Segments as the API gives them, from (duration in seconds, value at the start, value at the end).</summary>
        internal static JsonArray Segments(IEnumerable<(double Duration, double Value, double Value2)> segments) =>
            new JsonArray(segments.Select((s, i) => (JsonNode)new JsonObject
            {
                ["id"] = i + 1, ["duration"] = s.Duration, ["value"] = s.Value, ["value2"] = s.Value2, ["text"] = "", ["mediatime"] = 0, ["order"] = i + 1,
            }).ToArray());

        internal IEnumerable<JsonObject> WorkoutCategories() { lock (this) return WorkoutSeed("categories").Select(c => (JsonObject)c.DeepClone()).ToList(); }

        /// <summary>The workout if the user may see it: a public one, or one of the user's own.</summary>
        internal JsonObject FindWorkout(int id, int userId)
        {
            lock (this) return workouts.FirstOrDefault(w => (int)w["id"] == id && Visible(w, userId));
        }

        static bool Visible(JsonObject w, int userId) => w["ownerid"] == null || (int)w["ownerid"] == userId;

        /// <summary>The workouts of a category for the user: 1 = the favourites, 2 and 11 = own ones, else the public ones.</summary>
        internal IReadOnlyList<JsonObject> WorkoutsOf(int categoryId, int userId)
        {
            lock (this)
            {
                if (categoryId == 1) return workouts.Where(w => Visible(w, userId) && favouriteWorkouts.Contains((userId, (int)w["id"]))).ToList();
                return workouts.Where(w => (categoryId == 2 || categoryId == 11 ? w["ownerid"] != null && (int)w["ownerid"] == userId : w["ownerid"] == null)
                                           && w["categories"].AsArray().Any(c => (int)c == categoryId)).ToList();
            }
        }

        public bool IsFavouriteWorkout(int userId, int workoutId) { lock (this) return favouriteWorkouts.Contains((userId, workoutId)); }

        internal void SetFavouriteWorkout(int userId, int workoutId, bool favourite)
        {
            lock (this)
            {
                if (favourite) favouriteWorkouts.Add((userId, workoutId));
                else favouriteWorkouts.Remove((userId, workoutId));
            }
            Save();
        }

        /// <summary>Stores a new own workout of the user (its id given here) and returns it.</summary>
        internal JsonObject AddOwnWorkout(int userId, JsonObject workout)
        {
            lock (this)
            {
                workout["id"] = workouts.Count == 0 ? 1 : workouts.Max(w => (int)w["id"]) + 1;
                workout["ownerid"] = userId;
                workouts.Add(workout);
            }
            Save();
            return workout;
        }

        /// <summary>The user's own workouts (for tests: what an import or an edit left).</summary>
        public IReadOnlyList<JsonObject> OwnWorkouts(int userId)
        {
            lock (this) return workouts.Where(w => w["ownerid"] != null && (int)w["ownerid"] == userId).Select(w => (JsonObject)w.DeepClone()).ToList();
        }

        internal void UpdateOwnWorkout(JsonObject workout, string name, string description)
        {
            lock (this)
            {
                workout["name"] = name;
                workout["description"] = description;
            }
            Save();
        }

        internal void DeleteOwnWorkout(JsonObject workout)
        {
            lock (this)
            {
                workouts.Remove(workout);
                favouriteWorkouts.RemoveWhere(f => f.Workout == (int)workout["id"]);
            }
            Save();
        }

        /// <summary>The user's past rides of the workout.</summary>
        internal IReadOnlyList<JsonObject> Efforts(int workoutId, int userId)
        {
            lock (this) return WorkoutSeed("efforts").Where(e => (int)e["intervalid"] == workoutId && (int)e["userid"] == userId).ToList();
        }

        #region TrainingPeaks

        public bool IsTrainingPeaksConnected(int userId) { lock (this) return trainingPeaksUsers.Contains(userId); }

        /// <summary>Connects or disconnects the user's TrainingPeaks account; only tests call this.</summary>
        public void SetTrainingPeaksConnected(int userId, bool connected)
        {
            lock (this)
            {
                if (connected) trainingPeaksUsers.Add(userId);
                else trainingPeaksUsers.Remove(userId);
            }
        }

        /// <summary>The user's TrainingPeaks workouts of the day.</summary>
        internal IReadOnlyList<JsonObject> WorkoutsOfDay(int userId)
        {
            lock (this) return (workoutSeed["trainingpeaks"]?["wods"]?.AsArray() ?? new JsonArray()).Select(n => n.AsObject()).Where(w => (int)w["userid"] == userId).ToList();
        }

        /// <summary>The user's own workout imported from the workout of the day, if it was imported.</summary>
        internal JsonObject ImportedWorkoutOfDay(int userId, int wodId)
        {
            lock (this) return workouts.FirstOrDefault(w => w["tpwodid"] != null && (int)w["tpwodid"] == wodId && (int)w["ownerid"] == userId);
        }

        /// <summary>The workout of a workout of the day, not yet imported (id 0), in the TrainingPeaks category.</summary>
        internal static JsonObject ExpandWorkoutOfDay(JsonObject wod)
        {
            var workout = Expand(wod["interval"].AsObject());
            workout["id"] = 0;
            workout["tpwodid"] = (int)wod["id"];
            workout["categories"] = new JsonArray(11);
            return workout;
        }

        /// <summary>Imports the workout of the day as an own workout of the user in the TrainingPeaks category.</summary>
        internal JsonObject ImportWorkoutOfDay(int userId, JsonObject wod) => AddOwnWorkout(userId, ExpandWorkoutOfDay(wod));

        #endregion

        internal static string FormatDaysAgo(int days) => FormatUtc(DateTime.UtcNow.Date.AddDays(-days).AddHours(17));
    }
}
