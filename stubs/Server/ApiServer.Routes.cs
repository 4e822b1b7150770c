// Stand-in for the Sydenor API server: the route content paths (route categories, list, detail, recommendations, split
// results, virtual partners, live riders, favourite and rating; challenges; jerseys), answered from the Store in the
// shapes that RouteDataFactory, VirtualPartnerDataFactory, ChallengeDataFactory and the jersey parser read. Images are
// on this server's /cdn path.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    public sealed partial class ApiServer
    {
        // The answer of a route content path, or null when the path is not one of them.
        Reply RouteContent(Request r, string path)
        {
            switch (r.Method + " " + path)
            {
                case "GET route/categories": return Ok(new JsonArray(Store.RouteCategories().Where(c => SuitsSport(c, r)).ToArray<JsonNode>()));
                case "GET route/list": return RouteList(r);
                case "GET route/detail": return RouteDetail(r);
                case "GET route/recommended": return Recommended(r);
                case "GET route/splitresults": return SplitResults(r);
                case "GET route/virtualpartners": return VirtualPartners(r);
                case "GET multiplayer/route/riderscount": return Ok(JsonValue.Create(LiveRiders(IntParam(r, "routeid"))));
                case "GET multiplayer/riders/count": return Ok(new JsonObject { ["count"] = LiveRiders(IntParam(r, "routeId")) });
                case "PUT user/route/favourite": return Favourite(r, true);
                case "DELETE user/route/favourite": return Favourite(r, false);
                case "POST user/route/rate": return Rate(r);
                case "GET challenges/list": return ChallengeList(r);
                case "POST challenges/register": return ChallengeRegister(r);
                case "GET utility/jerseys": return Ok(new JsonArray(Store.Jerseys().Select(JerseyOf).ToArray()));
            }
            return null;
        }

        static int IntParam(Request r, string key) => int.TryParse(r[key], out int v) ? v : 0;

        // The sport parameters the client sends (suitableforcycling=1 or suitableforrunning=1) against an item's flags.
        static bool SuitsSport(JsonObject item, Request r) =>
            (r["suitableforcycling"] != "1" || (bool?)item["suitableforcycling"] == true) &&
            (r["suitableforrunning"] != "1" || (bool?)item["suitableforrunning"] == true);

        string Cdn(string path) => $"{Url}cdn/{path}";

        // A route as RouteDataFactory.ParseInfo reads it, with the user's favourite flag and the users' rating.
        JsonObject RouteInfoOf(JsonObject route, User u)
        {
            int id = (int)route["id"];
            var (rating, count) = Store.RouteRating(id);
            var info = new JsonObject
            {
                ["id"] = id, ["name"] = route["name"]?.ToString(), ["countrycode"] = route["countrycode"]?.ToString(),
                ["videoscreen"] = Cdn($"routes/{id}/video/thumbnail_313x147.png"), ["profile"] = Cdn($"routes/{id}/profile/profile_313x147.png"),
                ["version"] = (int?)route["version"] ?? 1, ["rating"] = rating, ["ratingcount"] = count,
            };
            foreach (var key in new[] { "length", "upclimb", "maxslope", "avgslope", "suitableforcycling", "suitableforrunning", "categories" })
                info[key] = route[key]?.DeepClone();
            info["favourite"] = u != null && Store.IsFavouriteRoute(u.Id, id);
            info["multilap"] = (bool?)route["multilap"] ?? false;
            info["videoset"] = VideoSet(route);
            if (route["arfileurl"] != null) info["arfileurl"] = Cdn(route["arfileurl"].ToString());
            return info;
        }

        // category, name (a part of it, in any case), supportsar / arfirst and the sport, applied to the stored routes.
        Reply RouteList(Request r)
        {
            var u = Store.UserOfAccessToken(r.Bearer, out _);
            int category = IntParam(r, "category");
            string name = r["name"];
            var routes = Store.Routes()
                .Where(x => SuitsSport(x, r))
                .Where(x => category <= 0 || x["categories"].AsArray().Any(c => (int)c == category))
                .Where(x => string.IsNullOrEmpty(name) || x["name"].ToString().Contains(name, StringComparison.OrdinalIgnoreCase))
                .Where(x => r["supportsar"] != "1" || x["arfileurl"] != null)
                .OrderBy(x => r["arfirst"] == "1" && x["arfileurl"] != null ? 0 : 1);
            return Ok(new JsonArray(routes.Select(x => (JsonNode)RouteInfoOf(x, u)).ToArray()));
        }

        Reply RouteDetail(Request r)
        {
            var route = Store.FindRoute(IntParam(r, "routeid"));
            if (route == null) return Error(404, 404, "Route not found: " + r["routeid"]);
            var u = Store.UserOfAccessToken(r.Bearer, out _);
            var detail = RouteInfoOf(route, u);
            var points = route["points"].AsArray();
            var distances = route["distances"].AsArray();
            detail["geometry"] = new JsonArray(points.Select((p, i) => (JsonNode)new JsonObject
            {
                ["latitude"] = p[0].DeepClone(), ["longitude"] = p[1].DeepClone(), ["distance"] = distances[i].DeepClone(), ["altitude"] = p[2].DeepClone(),
            }).ToArray());
            detail["videopoints"] = VideoPoints(route);
            detail["pois"] = new JsonArray(Splits(route).Select(s => (JsonNode)new JsonObject { ["name"] = s.Name, ["distance"] = s.Distance, ["issplit"] = true }).ToArray());
            var records = Store.RouteRecords((int)route["id"]);
            detail["record"] = records.Count == 0 ? 0 : records.Min(x => (long)x["duration"]);
            detail["userrecord"] = u == null ? 0 : records.Where(x => (int)x["userid"] == u.Id).Select(x => (long)x["duration"]).DefaultIfEmpty(0).Min();
            return Ok(detail);
        }

        // The route's split points: their fraction of the route in the seed, their distance from its length.
        static IEnumerable<(string Name, double Distance)> Splits(JsonObject route) =>
            (route["pois"]?.AsArray() ?? new JsonArray()).Select(p => (p["name"].ToString(), Math.Round(User.Num(p["fraction"]) * User.Num(route["length"]), 1)));

        // At each split, the riders' times from their past rides on the route (at an even pace), fastest first.
        Reply SplitResults(Request r)
        {
            var route = Store.FindRoute(IntParam(r, "routeid"));
            if (route == null) return Error(404, 404, "Route not found: " + r["routeid"]);
            double length = User.Num(route["length"]);
            var records = Store.RouteRecords((int)route["id"]);
            return Ok(new JsonArray(Splits(route).Select(s => (JsonNode)new JsonObject
            {
                ["distance"] = s.Distance,
                ["results"] = new JsonArray(records.OrderBy(x => (long)x["duration"]).Select((x, i) => (JsonNode)new JsonObject
                {
                    ["userid"] = x["userid"].DeepClone(), ["username"] = x["username"].DeepClone(), ["position"] = i + 1,
                    ["time"] = (long)Math.Round((long)x["duration"] * s.Distance / length), ["avatar"] = Cdn($"useravatar/{x["userid"]}/avatar_mobile.jpg"),
                }).ToArray()),
            }).ToArray()));
        }

        // Past rides on the route (their average speed from the route's length): username filter, orderby (username |
        // duration) with orderdir, offset and limit.
        Reply VirtualPartners(Request r)
        {
            int routeId = IntParam(r, "routeid");
            var route = Store.FindRoute(routeId);
            if (route == null) return Error(404, 404, "Route not found: " + r["routeid"]);
            IEnumerable<JsonObject> records = Store.RouteRecords(routeId)
                .Where(x => string.IsNullOrEmpty(r["username"]) || x["username"].ToString().Contains(r["username"], StringComparison.OrdinalIgnoreCase));
            Func<JsonObject, IComparable> key = r["orderby"] == "username" ? x => x["username"].ToString() : r["orderby"] == "duration" ? x => (long)x["duration"] : null;
            if (key != null) records = r["orderdir"] == "desc" ? records.OrderByDescending(key) : records.OrderBy(key);
            int limit = r["limit"] != null ? IntParam(r, "limit") : 100;
            return Ok(new JsonArray(records.Skip(IntParam(r, "offset")).Take(limit).Select(x =>
            {
                var vp = (JsonObject)x.DeepClone();
                vp["useravatar"] = Cdn($"useravatar/{x["userid"]}/avatar_mobile.jpg");
                vp["speedavg"] = Math.Round(User.Num(route["length"]) / ((long)x["duration"] / 1000.0), 2); // m/s
                return (JsonNode)vp;
            }).ToArray()));
        }

        // Each recommendation with its route and reason; an online one counts the route's live riders, a challenge one
        // names its challenge.
        Reply Recommended(Request r)
        {
            var u = Store.UserOfAccessToken(r.Bearer, out _);
            var list = new JsonArray();
            foreach (var rec in Store.Recommendations())
            {
                var route = Store.FindRoute((int)rec["routeid"]);
                if (route == null) continue;
                var attributes = new JsonObject { ["online_count"] = LiveRiders((int)route["id"]), ["friends_count"] = 0 };
                var challenge = rec["challengeid"] != null ? Store.FindChallenge((int)rec["challengeid"]) : null;
                if (challenge != null)
                    attributes["challenge"] = new JsonObject
                    {
                        ["id"] = challenge["id"].DeepClone(), ["title"] = challenge["title"].DeepClone(),
                        ["url"] = $"{Url}web/challenges/{challenge["id"]}", ["logo"] = Cdn($"challenges/{challenge["id"]}/logo.png"),
                    };
                list.Add(new JsonObject { ["route"] = RouteInfoOf(route, u), ["reason"] = rec["reason"].DeepClone(), ["reason_attributes"] = attributes });
            }
            return Ok(list);
        }

        Reply Favourite(Request r, bool favourite)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            int routeId = IntParam(r, "routeid");
            if (Store.FindRoute(routeId) == null) return Error(404, 404, "Route not found: " + r["routeid"]);
            Store.SetFavouriteRoute(u.Id, routeId, favourite);
            return Ok(JsonValue.Create(true));
        }

        Reply Rate(Request r)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            int routeId = IntParam(r, "routeid"), rating = IntParam(r, "rating");
            if (Store.FindRoute(routeId) == null) return Error(404, 404, "Route not found: " + r["routeid"]);
            if (rating < 1 || rating > 5) return Bad("Invalid value of rating.");
            Store.RateRoute(u.Id, routeId, rating);
            return Ok(JsonValue.Create(true));
        }

        #region Challenges and jerseys

        // The challenges with their dates (days from now in the seed), their status from those dates and the clock, and
        // whether the user is registered.
        JsonObject ChallengeOf(JsonObject c, User u)
        {
            int id = (int)c["id"];
            DateTime now = DateTime.UtcNow, from = now.Date.AddDays((int)c["days_from"]), to = now.Date.AddDays((int)c["days_to"]);
            return new JsonObject
            {
                ["id"] = id, ["title"] = c["title"].DeepClone(), ["descshort"] = c["descshort"].DeepClone(), ["logo"] = Cdn($"challenges/{id}/logo.png"),
                ["datefrom"] = Store.FormatUtc(from), ["dateto"] = Store.FormatUtc(to),
                ["status"] = now < from ? "planned" : now > to ? "finished" : "actual",
                ["issigned"] = u != null && Store.IsInChallenge(u.Id, id), ["iscompleted"] = false, ["racerscount"] = Store.ChallengeRacers(id),
            };
        }

        Reply ChallengeList(Request r)
        {
            var denied = Authorized(r, out var u);
            return denied ?? Ok(new JsonArray(Store.Challenges().Select(c => (JsonNode)ChallengeOf(c, u)).ToArray()));
        }

        Reply ChallengeRegister(Request r)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            var challenge = Store.FindChallenge(IntParam(r, "challengeid"));
            if (challenge == null) return Error(404, 404, "Challenge not found: " + r["challengeid"]);
            if ((string)ChallengeOf(challenge, u)["status"] == "finished") return Bad("The challenge has finished.");
            if (!Store.RegisterChallenge(u.Id, (int)challenge["id"])) return Bad("Already registered for the challenge.");
            return Ok(JsonValue.Create(true));
        }

        JsonNode JerseyOf(JsonObject j)
        {
            var jersey = (JsonObject)j.DeepClone();
            jersey["texture_url"] = Cdn($"jerseys/{j["id"]}/texture");
            jersey["image_url"] = Cdn($"jerseys/{j["id"]}/image.png");
            return jersey;
        }

        #endregion
    }
}
