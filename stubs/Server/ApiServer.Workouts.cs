// Stand-in for the Sydenor API server: the workout paths (/interval/categories, list, detail, efforts; /user/interval
// delete, favourite, update, import of an .erg / .mrc file; the TrainingPeaks workouts of the day and their import),
// answered from the Store in the shapes that WorkoutDataFactory, CategoryDataFactory and TrainingPeaksDataFactory read.
// A workout's duration, TSS and IF are computed from its segments and the user's FTP and weight.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    public sealed partial class ApiServer
    {
        /// <summary>The ApiError code of a TrainingPeaks call for a user whose TrainingPeaks account is not connected.</summary>
        public const int TrainingPeaksNotAuthorized = 5010;

        // The answer of a workout path, or null when the path is not one of them.
        Reply WorkoutContent(Request r, string path)
        {
            switch (r.Method + " " + path)
            {
                case "GET interval/categories": return Authorized(r, out _) ?? Ok(new JsonArray(Store.WorkoutCategories().ToArray<JsonNode>()));
                case "GET interval/list": return WorkoutList(r);
                case "GET interval/detail": return WithWorkout(r, (u, w) => Ok(WorkoutOf(w, u)));
                case "GET interval/efforts": return WithWorkout(r, (u, w) => Efforts(r, w));
                case "DELETE user/interval": return WithOwnWorkout(r, (u, w) => { Store.DeleteOwnWorkout(w); return Ok(JsonValue.Create(true)); });
                case "PUT user/interval/favourite": return WithWorkout(r, (u, w) => { Store.SetFavouriteWorkout(u.Id, (int)w["id"], true); return Ok(JsonValue.Create(true)); });
                case "DELETE user/interval/favourite": return WithWorkout(r, (u, w) => { Store.SetFavouriteWorkout(u.Id, (int)w["id"], false); return Ok(JsonValue.Create(true)); });
                case "POST user/interval/update": return WithOwnWorkout(r, (u, w) => UpdateWorkout(r, w));
                case "POST user/interval/import": return ImportWorkout(r);
                case "GET user/interval/tpwodlist": return WithTrainingPeaks(r, u => WorkoutsOfDay(r, u));
                case "GET user/interval/tpwodimport": return WithTrainingPeaks(r, u => ImportWorkoutOfDay(r, u));
            }
            return null;
        }

        // The workout of the intervalid parameter that the signed-in user may see, handed to the answer.
        Reply WithWorkout(Request r, Func<User, JsonObject, Reply> answer)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            var workout = Store.FindWorkout(IntParam(r, "intervalid"), u.Id);
            return workout == null ? Error(404, 404, "Workout not found: " + r["intervalid"]) : answer(u, workout);
        }

        // As WithWorkout, for a workout that the user owns.
        Reply WithOwnWorkout(Request r, Func<User, JsonObject, Reply> answer) =>
            WithWorkout(r, (u, w) => w["ownerid"] == null ? Error(403, 403, "Only an own workout can be changed.") : answer(u, w));

        // A workout as WorkoutDataFactory.ParseWorkout reads it, for the user: duration, TSS and IF at the user's FTP,
        // the favourite flag (and category 1), the user as the author of an own workout.
        JsonObject WorkoutOf(JsonObject stored, User u)
        {
            var w = (JsonObject)stored.DeepClone();
            int id = (int)w["id"];
            bool favourite = Store.IsFavouriteWorkout(u.Id, id);
            var segments = w["segments"].AsArray().Select(s => (User.Num(s["duration"]), User.Num(s["value"]), User.Num(s["value2"]))).ToList();
            var profile = u.ToProfileJson();
            var (duration, tss, intensity) = Load(segments, w["intervaltypeid"]?.ToString(), User.Num(profile["ftp"]), User.Num(profile["weight"]));
            w["duration"] = duration;
            w["tss"] = tss;
            w["if"] = intensity;
            w["isfavourite"] = favourite;
            if (favourite) w["categories"].AsArray().Add(1);
            if (w["ownerid"] != null && w["tpwodid"] == null)
            {
                w["authorid"] = u.Id;
                w["authorname"] = u.Username;
            }
            w["preview"] = Cdn($"intervals/{id}/preview.png");
            w["promo_picture_url"] = Cdn($"intervals/{id}/promo.png");
            foreach (var key in new[] { "ownerid", "tpwodid", "importedfrom" }) w.Remove(key);
            return w;
        }

        // Duration (s), TSS and IF of the segments: each segment's power as a fraction of the FTP (linear over a ramp),
        // IF the fourth-power mean of it (normalized power / FTP), TSS = hours x IF² x 100. Grades (Slope) give no power.
        static (double Duration, double Tss, double If) Load(List<(double Duration, double Value, double Value2)> segments, string type, double ftp, double weight)
        {
            double duration = segments.Sum(s => s.Duration);
            Func<double, double> fraction = type switch
            {
                "Power" => v => v / ftp,
                "PowerWeight" => v => v * weight / ftp,
                "FTP" => v => v / 100,
                _ => null,
            };
            if (fraction == null || duration <= 0 || ftp <= 0) return (duration, 0, 0);
            double fourth = segments.Sum(s =>
            {
                double a = fraction(s.Value), b = fraction(s.Value2);
                return s.Duration * (Math.Abs(b - a) < 1e-9 ? Math.Pow(a, 4) : (Math.Pow(b, 5) - Math.Pow(a, 5)) / (5 * (b - a)));
            });
            double intensity = Math.Pow(fourth / duration, 0.25);
            return (duration, Math.Round(duration / 3600 * intensity * intensity * 100, 1), Math.Round(intensity, 2));
        }

        Reply WorkoutList(Request r)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            return Ok(new JsonArray(Store.WorkoutsOf(IntParam(r, "category"), u.Id).Select(w => (JsonNode)WorkoutOf(w, u)).ToArray()));
        }

        // The efforts of the user named by username (the signed-in one when none is named) on the workout.
        Reply Efforts(Request r, JsonObject workout)
        {
            var rider = string.IsNullOrEmpty(r["username"]) ? Store.UserOfAccessToken(r.Bearer, out _) : Store.FindByLogin(r["username"]);
            if (rider == null) return Error(404, 404, "User not found: " + r["username"]);
            return Ok(new JsonArray(Store.Efforts((int)workout["id"], rider.Id).Select(e => (JsonNode)new JsonObject
            {
                ["id"] = e["id"].DeepClone(), ["date"] = Store.FormatDaysAgo((int)e["days_ago"]), ["duration"] = e["duration"].DeepClone(),
                ["tss"] = e["tss"].DeepClone(), ["if"] = e["if"].DeepClone(),
            }).ToArray()));
        }

        Reply UpdateWorkout(Request r, JsonObject workout)
        {
            if (string.IsNullOrWhiteSpace(r["name"])) return Bad("The name of a workout cannot be empty.");
            Store.UpdateOwnWorkout(workout, r["name"].Trim(), r["description"] ?? "");
            return Ok(JsonValue.Create(true));
        }

        #region Import

        // filename + content of an .erg (watts) or .mrc (% of FTP) file -> {interval: the new own workout, isnew}; the same
        // file imported again gives the workout imported before (isnew false).
        Reply ImportWorkout(Request r)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            string name = r["filename"] ?? "", extension = System.IO.Path.GetExtension(name).ToLowerInvariant();
            string type = extension == ".erg" ? "Power" : extension == ".mrc" ? "FTP" : null;
            if (type == null) return Bad("Only .erg and .mrc workout files can be imported.");
            var course = ParseCourse(r["content"] ?? "");
            if (course == null) return Bad("The file is not a workout: it has no course data of minutes and values.");
            var segments = Store.Segments(course.Value.Segments);
            var existing = Store.OwnWorkouts(u.Id).FirstOrDefault(w => w["importedfrom"]?.ToString() == name && JsonNode.DeepEquals(w["segments"], segments));
            if (existing != null) return Ok(new JsonObject { ["interval"] = WorkoutOf(existing, u), ["isnew"] = false });
            var workout = new JsonObject
            {
                ["name"] = course.Value.Name ?? System.IO.Path.GetFileNameWithoutExtension(name), ["description"] = course.Value.Description ?? "",
                ["intervaltypeid"] = type, ["certification"] = "New", ["rating"] = 0, ["ratingscount"] = 0, ["categories"] = new JsonArray(2),
                ["recommendedrouteid"] = 0, ["importedfrom"] = name, ["segments"] = segments, ["instructions"] = course.Value.Instructions,
            };
            workout = Store.AddOwnWorkout(u.Id, workout);
            return Ok(new JsonObject { ["interval"] = WorkoutOf(workout, u), ["isnew"] = true });
        }

        // An ERG / MRC course: the header's DESCRIPTION and FILE NAME, the [COURSE DATA] points "minutes value" (two points
        // at one time make a step, two values over a span a ramp) and the [COURSE TEXT] lines "seconds text [showtime]".
        static (string Name, string Description, List<(double, double, double)> Segments, JsonArray Instructions)? ParseCourse(string content)
        {
            string section = null, name = null, description = null;
            var points = new List<(double Minutes, double Value)>();
            var instructions = new JsonArray();
            foreach (var raw in content.Split('\n'))
            {
                string line = raw.Trim();
                if (line.StartsWith("[")) { section = line.ToUpperInvariant(); continue; }
                if (line.Length == 0 || line.StartsWith(";")) continue;
                if (section == "[COURSE HEADER]" && line.Contains('='))
                {
                    string key = line.Substring(0, line.IndexOf('=')).Trim().ToUpperInvariant(), value = line.Substring(line.IndexOf('=') + 1).Trim();
                    if (key == "DESCRIPTION") description = value;
                    if (key == "FILE NAME") name = System.IO.Path.GetFileNameWithoutExtension(value);
                }
                else if (section == "[COURSE DATA]")
                {
                    var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double minutes)
                        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
                        || (points.Count > 0 && minutes < points[^1].Minutes))
                        return null;
                    points.Add((minutes, value));
                }
                else if (section == "[COURSE TEXT]")
                {
                    var parts = line.Split('\t');
                    if (parts.Length >= 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double at))
                        instructions.Add(new JsonObject
                        {
                            ["id"] = instructions.Count + 1, ["timefromstart"] = at, ["text"] = parts[1].Trim(),
                            ["showtime"] = parts.Length > 2 && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double show) ? show : 10,
                        });
                }
            }
            var segments = new List<(double, double, double)>();
            for (int i = 1; i < points.Count; i++)
            {
                double seconds = Math.Round((points[i].Minutes - points[i - 1].Minutes) * 60);
                if (seconds > 0) segments.Add((seconds, points[i - 1].Value, points[i].Value));
            }
            return segments.Count == 0 ? null : (name, description, segments, instructions);
        }

        #endregion

        #region TrainingPeaks

        // The signed-in user, if the userid parameter names that user and the user's TrainingPeaks account is connected
        // (else the ApiError 5010 that ApiOperationGetTrainingPeaksWorkoutsOfDay turns into ApiNotAuthorizedException).
        Reply WithTrainingPeaks(Request r, Func<User, Reply> answer)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            if (IntParam(r, "userid") != u.Id) return Error(403, 403, "TrainingPeaks workouts can be read only for the signed-in user.");
            if (!Store.IsTrainingPeaksConnected(u.Id)) return Error(401, TrainingPeaksNotAuthorized, "The TrainingPeaks account is not connected.");
            return answer(u);
        }

        // {id, completed, ftp_tp, interval} of each workout of the day; unsupported ones only with include_unsupported=1.
        // An imported one carries the id of its own workout, the others id 0.
        Reply WorkoutsOfDay(Request r, User u) =>
            Ok(new JsonArray(Store.WorkoutsOfDay(u.Id).Where(w => r["include_unsupported"] == "1" || (bool?)w["supported"] != false).Select(w =>
            {
                var imported = Store.ImportedWorkoutOfDay(u.Id, (int)w["id"]);
                var interval = imported != null ? WorkoutOf(imported, u) : WorkoutOf(Store.ExpandWorkoutOfDay(w), u);
                return (JsonNode)new JsonObject
                {
                    ["id"] = w["id"].DeepClone(), ["completed"] = w["completed"].DeepClone(), ["ftp_tp"] = w["ftp_tp"]?.DeepClone(), ["interval"] = interval,
                };
            }).ToArray()));

        Reply ImportWorkoutOfDay(Request r, User u)
        {
            var wod = Store.WorkoutsOfDay(u.Id).FirstOrDefault(w => (int)w["id"] == IntParam(r, "wodid"));
            if (wod == null) return Error(404, 404, "Workout of the day not found: " + r["wodid"]);
            var workout = Store.ImportedWorkoutOfDay(u.Id, (int)wod["id"]) ?? Store.ImportWorkoutOfDay(u.Id, wod);
            return Ok(new JsonObject { ["interval"] = WorkoutOf(workout, u) });
        }

        #endregion
    }
}
