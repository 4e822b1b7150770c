// Stand-in for the Sydenor API server: the route content of its store (route categories, routes with their trajectory
// points, other riders' past rides on them, recommendations, challenges, jerseys), seeded from
// data/routes.json. Length, climb and grades are computed from the points; each user's favourite routes, route ratings
// and challenge registrations are kept in the store (and in the state file, where one is named).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    public sealed partial class Store
    {
        JsonObject content = new JsonObject();
        readonly HashSet<(int User, int Route)> favouriteRoutes = new HashSet<(int, int)>();
        readonly Dictionary<(int User, int Route), int> routeRatings = new Dictionary<(int, int), int>();
        readonly HashSet<(int User, int Challenge)> challengeRegistrations = new HashSet<(int, int)>();

        void LoadContent(string dataDir, JsonObject state)
        {
            content = Read(dataDir, "routes.json")?.AsObject() ?? content;
            foreach (var route in Items("routes")) Measure(route);
            if (state?["content"] is not JsonObject saved) return;
            foreach (var f in saved["favourites"].AsArray()) favouriteRoutes.Add(((int)f[0], (int)f[1]));
            foreach (var r in saved["ratings"].AsArray()) routeRatings[((int)r[0], (int)r[1])] = (int)r[2];
            foreach (var c in saved["challenges"].AsArray()) challengeRegistrations.Add(((int)c[0], (int)c[1]));
        }

        JsonObject ContentState() => new JsonObject
        {
            ["favourites"] = new JsonArray(favouriteRoutes.Select(f => (JsonNode)new JsonArray(f.User, f.Route)).ToArray()),
            ["ratings"] = new JsonArray(routeRatings.Select(r => (JsonNode)new JsonArray(r.Key.User, r.Key.Route, r.Value)).ToArray()),
            ["challenges"] = new JsonArray(challengeRegistrations.Select(c => (JsonNode)new JsonArray(c.User, c.Challenge)).ToArray()),
        };

        IEnumerable<JsonObject> Items(string key) => (content[key]?.AsArray() ?? new JsonArray()).Select(n => n.AsObject());

        // The distance of each point from the start (haversine), the length, the climb and the grades of a route.
        static void Measure(JsonObject route)
        {
            var points = route["points"].AsArray().Select(p => (Lat: User.Num(p[0]), Lon: User.Num(p[1]), Alt: User.Num(p[2]))).ToList();
            var distances = new JsonArray();
            double length = 0, climb = 0, maxSlope = 0;
            for (int i = 0; i < points.Count; i++)
            {
                if (i > 0)
                {
                    double step = Haversine(points[i - 1].Lat, points[i - 1].Lon, points[i].Lat, points[i].Lon);
                    double rise = points[i].Alt - points[i - 1].Alt;
                    length += step;
                    climb += Math.Max(0, rise);
                    if (step > 0) maxSlope = Math.Max(maxSlope, rise / step * 100);
                }
                distances.Add(Math.Round(length, 1));
            }
            route["distances"] = distances;
            route["length"] = Math.Round(length, 1);
            route["upclimb"] = (int)Math.Round(climb);
            route["maxslope"] = Math.Round(maxSlope, 1);
            route["avgslope"] = length > 0 ? Math.Round(climb / length * 100, 1) : 0;
        }

        static double Haversine(double lat1, double lon1, double lat2, double lon2)
        {
            const double R = 6371000, Rad = Math.PI / 180;
            double dLat = (lat2 - lat1) * Rad, dLon = (lon2 - lon1) * Rad;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * Rad) * Math.Cos(lat2 * Rad) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * R * Math.Asin(Math.Sqrt(a));
        }

        #region Routes

        internal IEnumerable<JsonObject> RouteCategories() { lock (this) return Items("categories").Select(c => (JsonObject)c.DeepClone()).ToList(); }

        internal JsonObject FindRoute(int id) { lock (this) return Items("routes").FirstOrDefault(r => (int)r["id"] == id); }

        internal IReadOnlyList<JsonObject> Routes() { lock (this) return Items("routes").ToList(); }

        /// <summary>Whether the user has the route among the favourites.</summary>
        public bool IsFavouriteRoute(int userId, int routeId) { lock (this) return favouriteRoutes.Contains((userId, routeId)); }

        /// <summary>The average of the users' ratings of the route (0 without one) and their count.</summary>
        internal (int Rating, int Count) RouteRating(int routeId)
        {
            lock (this)
            {
                var ratings = routeRatings.Where(kv => kv.Key.Route == routeId).Select(kv => kv.Value).ToList();
                return (ratings.Count == 0 ? 0 : (int)Math.Round(ratings.Average()), ratings.Count);
            }
        }

        /// <summary>The user's rating of the route, or null.</summary>
        public int? RatingOf(int userId, int routeId) { lock (this) return routeRatings.TryGetValue((userId, routeId), out int r) ? r : (int?)null; }

        internal void SetFavouriteRoute(int userId, int routeId, bool favourite)
        {
            lock (this)
            {
                if (favourite) favouriteRoutes.Add((userId, routeId));
                else favouriteRoutes.Remove((userId, routeId));
            }
            Save();
        }

        internal void RateRoute(int userId, int routeId, int rating)
        {
            lock (this) routeRatings[(userId, routeId)] = rating;
            Save();
        }

        /// <summary>Other riders' past rides on the route (the virtual partners).</summary>
        internal IReadOnlyList<JsonObject> RouteRecords(int routeId) { lock (this) return Items("records").Where(r => (int)r["routeid"] == routeId).ToList(); }

        internal IReadOnlyList<JsonObject> Recommendations() { lock (this) return Items("recommended").ToList(); }

        #endregion

        #region Challenges and jerseys

        internal IReadOnlyList<JsonObject> Challenges() { lock (this) return Items("challenges").ToList(); }

        internal JsonObject FindChallenge(int id) { lock (this) return Items("challenges").FirstOrDefault(c => (int)c["id"] == id); }

        public bool IsInChallenge(int userId, int challengeId) { lock (this) return challengeRegistrations.Contains((userId, challengeId)); }

        internal int ChallengeRacers(int challengeId)
        {
            lock (this) return ((int?)FindChallenge(challengeId)?["racerscount"] ?? 0) + challengeRegistrations.Count(c => c.Challenge == challengeId);
        }

        /// <summary>Registers the user for the challenge; false if already registered.</summary>
        internal bool RegisterChallenge(int userId, int challengeId)
        {
            bool added;
            lock (this) added = challengeRegistrations.Add((userId, challengeId));
            Save();
            return added;
        }

        internal IReadOnlyList<JsonObject> Jerseys() { lock (this) return Items("jerseys").ToList(); }

        #endregion

        internal static string FormatUtc(DateTime time) => time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
