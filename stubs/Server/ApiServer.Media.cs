// Stand-in for the Sydenor API server's media on its CDN path: the route videos named by a route's videoset (bytes made
// for the stand-in, of the size the seed gives, that no player decodes; a Range request is answered from its offset, on a
// slow line so that a download shows its progress), the AR file of an AR route (ARData as gzip JSON, made from the route's
// points: one camera position and rotation per video frame along the trajectory, from the video points; a panorama), and
// the AssetBundle stand-in's bundles (zip archives of images): a panorama, and the jersey textures (jersey, helm, bike) that
// the client asks for with its model and platform (texture_male_osx).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Sydenor.Server
{
    public sealed partial class ApiServer
    {
        const double VideoFps = 29.97;
        const long LargestServedVideo = 64 << 20;

        int videoBreaks;

        /// <summary>The next this many video answers break off half way (the connection dropped), as on a broken line: a
        /// host's or test's setting.</summary>
        public int VideoBreaks { get { lock (Store) return videoBreaks; } set { lock (Store) videoBreaks = value; } }

        /// <summary>While set, the AR files are not served (an internal error): a host's or test's setting.</summary>
        public bool ArFilesFail { get; set; }

        // The answer of a media path, or null when the path is not one of them.
        Reply Media(Request r, string path)
        {
            if (r.Method != "GET") return null;
            var m = Regex.Match(path, @"^cdn/routes/(\d+)/(video/[^/]+|ar/route\.arz|ar/panorama\.bundle)$");
            if (m.Success)
            {
                var route = Store.FindRoute(int.Parse(m.Groups[1].Value));
                if (route == null) return Error(404, 404, "Route not found: " + m.Groups[1].Value);
                if (m.Groups[2].Value == "ar/panorama.bundle") return new Reply { File = Bundle("panorama") };
                if (m.Groups[2].Value == "ar/route.arz") return route["arfileurl"] == null ? null : ArFilesFail ? Error(500, 500, "AR file not available") : new Reply { File = ArFile(route) };
                var video = (route["videos"]?.AsArray() ?? new JsonArray()).FirstOrDefault(v => VideoPath(route, v) == m.Groups[2].Value);
                return video == null ? null : VideoFile(r, (long)video["size"]);
            }
            m = Regex.Match(path, @"^cdn/jerseys/(\d+)/texture(_[a-z]+)*$");
            if (m.Success) return new Reply { File = Bundle("jersey", "helm", "bike") };
            return null;
        }

        static string VideoPath(JsonObject route, JsonNode video) =>
            $"video/{video["quality"]}{((bool?)video["isoflow"] == true ? "_oflow" : "")}.mp4";

        // The route's videos as RouteDataFactory.ParseVideo reads them.
        JsonArray VideoSet(JsonObject route) => new JsonArray((route["videos"]?.AsArray() ?? new JsonArray()).Select(v => (JsonNode)new JsonObject
        {
            ["url"] = Cdn($"routes/{route["id"]}/{VideoPath(route, v)}"), ["quality"] = v["quality"].DeepClone(),
            ["size"] = v["size"].DeepClone(), ["isoflow"] = (bool?)v["isoflow"] ?? false,
        }).ToArray());

        // The video points of the seed (a fraction of the route's length, the video time in seconds) as distances: the last
        // one at the end is the route's length itself.
        static JsonArray VideoPoints(JsonObject route) => new JsonArray(VideoTimes(route).Select(p => (JsonNode)new JsonObject
        {
            ["distance"] = p.Distance, ["videotime"] = p.Time,
        }).ToArray());

        static List<(double Distance, double Time)> VideoTimes(JsonObject route)
        {
            double length = User.Num(route["length"]);
            return (route["videopoints"]?.AsArray() ?? new JsonArray())
                .Select(p => (User.Num(p[0]) >= 1 ? length : Math.Round(User.Num(p[0]) * length, 1), User.Num(p[1]))).ToList();
        }

        // The video's bytes (an MP4 file type box, then a pattern), from the Range's offset if one is asked for.
        Reply VideoFile(Request r, long size)
        {
            if (size > LargestServedVideo) return Error(404, 404, "The stand-in serves no video of this size");
            var bytes = new byte[size];
            for (long i = 0; i < size; i++) bytes[i] = (byte)(i * 31 % 251);
            Encoding.ASCII.GetBytes("\0\0\0\x18ftypisom").CopyTo(bytes, 0);
            var range = Regex.Match(r.Range ?? "", @"^bytes=(\d+)-$");
            long from = range.Success ? long.Parse(range.Groups[1].Value) : 0;
            if (from >= size) return new Reply { Status = 416, ContentRange = $"bytes */{size}" };
            var reply = range.Success
                ? new Reply { Status = 206, File = bytes.Skip((int)from).ToArray(), Slow = true, ContentRange = $"bytes {from}-{size - 1}/{size}" }
                : new Reply { File = bytes, Slow = true };
            lock (Store)
            {
                if (videoBreaks > 0)
                {
                    videoBreaks--;
                    reply.BreakAt = reply.File.Length / 2;
                }
            }
            return reply;
        }

        // A zip archive with one copy of the placeholder image per name.
        byte[] Bundle(params string[] names)
        {
            byte[] image = File.ReadAllBytes(Path.Combine(DataDir, "placeholder.png"));
            using var data = new MemoryStream();
            using (var zip = new ZipArchive(data, ZipArchiveMode.Create))
                foreach (string name in names)
                    using (var s = zip.CreateEntry(name + ".png").Open())
                        s.Write(image, 0, image.Length);
            return data.ToArray();
        }

        // ARData of the route: for each video frame, the camera where the video points put it on the trajectory (metres east,
        // up and north of the start; turned to the bearing of the road), and a panorama half way.
        byte[] ArFile(JsonObject route)
        {
            var points = route["points"].AsArray().Select(p => (Lat: User.Num(p[0]), Lon: User.Num(p[1]), Alt: User.Num(p[2]))).ToList();
            var distances = route["distances"].AsArray().Select(d => User.Num(d)).ToList();
            var times = VideoTimes(route);
            int frames = (int)Math.Ceiling(times.Last().Time * VideoFps) + 1;
            double lat0 = points[0].Lat, lon0 = points[0].Lon, alt0 = points[0].Alt, east = 111320 * Math.Cos(lat0 * Math.PI / 180), north = 110540;
            var positions = new StringBuilder();
            var rotations = new StringBuilder();
            for (int f = 0; f < frames; f++)
            {
                double distance = Interpolate(times.Select(t => t.Time).ToList(), times.Select(t => t.Distance).ToList(), f / VideoFps);
                int i = Math.Clamp(distances.FindIndex(d => d >= distance), 1, points.Count - 1);
                double k = distances[i] > distances[i - 1] ? Math.Clamp((distance - distances[i - 1]) / (distances[i] - distances[i - 1]), 0, 1) : 0;
                var (a, b) = (points[i - 1], points[i]);
                double x = (a.Lon + (b.Lon - a.Lon) * k - lon0) * east, z = (a.Lat + (b.Lat - a.Lat) * k - lat0) * north, y = a.Alt + (b.Alt - a.Alt) * k - alt0;
                double bearing = Math.Atan2((b.Lon - a.Lon) * east, (b.Lat - a.Lat) * north) * 180 / Math.PI;
                positions.Append(f == 0 ? "" : ",").Append(Vector(x, y, z));
                rotations.Append(f == 0 ? "" : ",").Append(Vector(0, bearing, 0));
            }
            string json = "{\"Route\":{\"Visibility\":[150],\"CameraPositions\":[" + positions + "],\"CameraRotations\":[" + rotations + "]," +
                "\"SlamSegments\":[0],\"CameraProjectionParameters\":[{\"alpha\":1000,\"beta\":1000,\"cx\":960,\"cy\":540}]," +
                "\"LeftHanded\":false,\"VideoFrameOffset\":0,\"CameraHeight\":1.5,\"RiderScale\":1}," +
                "\"Objects\":[],\"Panoramas\":[{\"name\":\"" + route["name"] + "\",\"url\":\"" + Cdn($"routes/{route["id"]}/ar/panorama.bundle") +
                "\",\"frame\":" + frames / 2 + ",\"visibilityRear\":100,\"visibilityFront\":100,\"matrix\":[1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1]}]}";
            using var data = new MemoryStream();
            using (var gzip = new GZipStream(data, CompressionLevel.Optimal))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return data.ToArray();
        }

        static string Vector(double x, double y, double z) =>
            string.Format(CultureInfo.InvariantCulture, "{{\"x\":{0:0.###},\"y\":{1:0.###},\"z\":{2:0.###}}}", x, y, z);

        static double Interpolate(List<double> xs, List<double> ys, double x)
        {
            int i = Math.Clamp(xs.FindIndex(v => v >= x), 1, xs.Count - 1);
            double k = xs[i] > xs[i - 1] ? Math.Clamp((x - xs[i - 1]) / (xs[i] - xs[i - 1]), 0, 1) : 0;
            return ys[i - 1] + (ys[i] - ys[i - 1]) * k;
        }
    }
}
