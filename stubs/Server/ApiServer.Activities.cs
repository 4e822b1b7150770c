// Stand-in for the Sydenor API server: the activity paths. POST /workout/import reads the uploaded ride (the base64
// gzip XML of the client's TrainingRecord: its route, name, start, distance and samples) and answers with the id of
// the import process; GET /async/state tells that process's state (pending, then done with the new activity's
// workoutid, or failed where the ride could not be read); GET /workout/detail gives a stored ride's or a past ride's
// time series as virtual partners read them (base64 zlib JSON, speed in km/h). All need the bearer of a user.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Sydenor.Server
{
    public sealed partial class ApiServer
    {
        // The answer to an activity path, or null when the path is not one.
        Reply Activities(Request r, string path)
        {
            switch (r.Method + " " + path)
            {
                case "POST workout/import": return ImportActivity(r);
                case "GET async/state": return AsyncState(r);
                case "GET workout/detail": return ActivityDetail(r);
            }
            return null;
        }

        Reply ImportActivity(Request r)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            if (Store.ImportsFail)
            {
                Store.CountImportRequest();
                return Error(500, 500, "The import is not available now.");
            }
            Store.Activity activity = null;
            string error = null;
            try
            {
                activity = ReadRide(r["file"]);
                activity.UserId = u.Id;
                lock (Store) activity.Weight = User.Num(u.Profile["weight"]);
            }
            catch (Exception e) when (e is FormatException || e is InvalidDataException || e is System.Xml.XmlException || e is ArgumentNullException)
            {
                error = "The activity file could not be read: " + e.Message;
            }
            if (Store.ImportProcessesFail) error ??= "The activity could not be imported now.";
            return Ok(JsonValue.Create(Store.StartImport(u.Id, activity, error)));
        }

        // The ride of a TrainingRecord XML, gzip-compressed and base64-encoded.
        static Store.Activity ReadRide(string file)
        {
            using var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(file)), CompressionMode.Decompress);
            var root = XDocument.Load(gzip).Root;
            string Value(string name) => root.Element(name)?.Value;
            double Number(string name) => double.TryParse(Value(name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v) ? v : 0;
            var activity = new Store.Activity
            {
                RouteId = (int)Number("track"), SportId = (int)Number("SportID"), Name = Value("trainingName"), Start = Value("start"), Distance = Number("dist"),
            };
            foreach (var sample in root.Element("samples")?.Elements() ?? Enumerable.Empty<XElement>())
                activity.Series[(int)sample.Attribute("atrID")] = sample.Descendants("sval")
                    .Select(v => double.Parse(v.Attribute("val").Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return activity;
        }

        Reply AsyncState(Request r)
        {
            var denied = Authorized(r, out _);
            if (denied != null) return denied;
            var state = Store.ImportState(r["processid"]);
            if (state == null) return Error(404, 404, "Unknown process: " + r["processid"]);
            var (completed, error, activityId) = state.Value;
            return Ok(new JsonObject
            {
                ["id"] = r["processid"], ["state"] = !completed ? "Pending" : error != null ? "Failed" : "Finished", ["stateDetail"] = error,
                ["completed"] = completed, ["result"] = completed && error == null ? new JsonObject { ["workoutid"] = activityId } : null,
            });
        }

        // The asked time series (timeseriesids, a JSON list of attribute ids) of a ride; speed in km/h.
        Reply ActivityDetail(Request r)
        {
            var denied = Authorized(r, out _);
            if (denied != null) return denied;
            var activity = Store.FindActivity(IntParam(r, "workoutid"));
            if (activity == null) return Error(404, 404, "Activity not found: " + r["workoutid"]);
            var ids = r["timeseriesids"] != null ? JsonNode.Parse(r["timeseriesids"]).AsArray().Select(n => (int)n).ToArray() : activity.Series.Keys.ToArray();
            var series = new JsonArray(ids.Where(activity.Series.ContainsKey).Select(id => (JsonNode)new JsonObject
            {
                ["meta"] = new JsonObject { ["atributeid"] = id },
                ["data"] = new JsonArray(activity.Series[id].Select(v => (JsonNode)JsonValue.Create(id == 3 ? Math.Round(v * 3.6, 2) : v)).ToArray()),
            }).ToArray());
            var zlib = new MemoryStream();
            using (var z = new ZLibStream(zlib, CompressionLevel.Fastest, true))
            {
                byte[] json = Encoding.ASCII.GetBytes(series.ToJsonString());
                z.Write(json, 0, json.Length);
            }
            return Ok(new JsonObject
            {
                ["workoutid"] = activity.Id, ["currentweight"] = activity.Weight, ["sportid"] = activity.SportId, ["timeseries"] = Convert.ToBase64String(zlib.ToArray()),
            });
        }
    }
}
