// Stand-in for the Sydenor API server: an HttpListener on 127.0.0.1 serving the REST paths (OAuth2 token and authorize,
// /user/...) and the gateway paths (/features, /localization-resources) that the client calls, answered from the Store
// in the JSON shapes the client's parsers read. REST answers are the bare result (object, array or value); errors are
// HTTP 4xx with {"code":N,"message":"..."} (ApiError), OAuth2 errors {"error":"invalid_grant|invalid_client|...",
// "error_description":"..."}, and a missing/unknown/expired bearer 401 with "error":"invalid_token".
// It also serves the self-update files of its data folder's update/ (the version file, the installer) and records the
// analytics hits posted to /ga (AnalyticsHits); Stop and Restart take it off the network and back.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace Sydenor.Server
{
    public sealed partial class ApiServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5080/";

        // ApiError codes of the answers refused for their content (HTTP 400).
        public const int InvalidParameter = 1000, EmailTaken = 1001, UsernameTaken = 1002, InvalidClient = 1003, InvalidSocialToken = 1004;

        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        HttpListener listener = new HttpListener();
        readonly List<string> analytics = new List<string>();

        public string Url { get; }
        /// <summary>The folder of the seed files, and of update/ (the version file and the installer).</summary>
        public string DataDir { get; private set; }
        /// <summary>The JSON body of each analytics hit posted to /ga, in order.</summary>
        public IReadOnlyList<string> AnalyticsHits { get { lock (analytics) return analytics.ToList(); } }
        public Store Store { get; }
        /// <summary>Each request handled, as "METHOD /path -> status" (for tests and the console).</summary>
        public event Action<string> Logged;

        ApiServer(string url, Store store)
        {
            Url = url.EndsWith("/") ? url : url + "/";
            Store = store;
        }

        /// <summary>Starts serving on <paramref name="url"/> from the seed files in <paramref name="dataDir"/>
        /// (default: data/ next to the binary); with <paramref name="statePath"/>, users and refresh tokens are kept in that file.</summary>
        public static ApiServer Start(string url = DefaultUrl, string dataDir = null, string statePath = null)
        {
            dataDir ??= Path.Combine(AppContext.BaseDirectory, "data");
            var server = new ApiServer(url, new Store(dataDir, statePath)) { DataDir = dataDir };
            server.listener.Prefixes.Add(server.Url);
            server.listener.Start();
            _ = server.LoopAsync();
            return server;
        }

        public void Stop()
        {
            if (!listener.IsListening) return;
            listener.Stop();
            listener.Close();
        }

        /// <summary>Serves again on the same URL, with the same store, after <see cref="Stop"/>.</summary>
        public void Restart()
        {
            if (listener.IsListening) return;
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            _ = LoopAsync();
        }

        async Task LoopAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        #region Request and reply

        sealed class Request
        {
            public string Method, Path, Bearer, Range;
            public NameValueCollection Params = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            public JsonNode Json;
            public string this[string key] => Params[key];
        }

        sealed class Reply
        {
            public int Status = 200;
            public JsonNode Body;
            public string Location;
            public byte[] File;
            public bool Slow;
            public string ContentRange;
            public int BreakAt = -1;
        }

        static Reply Ok(JsonNode body) => new Reply { Body = body };

        static Reply Error(int status, int code, string message) =>
            new Reply { Status = status, Body = new JsonObject { ["code"] = code, ["message"] = message } };

        static Reply Bad(string message, int code = InvalidParameter) => Error(400, code, message);

        static Reply OAuthError(int status, string error, string description) =>
            new Reply { Status = status, Body = new JsonObject { ["error"] = error, ["error_description"] = description } };

        void Handle(HttpListenerContext ctx)
        {
            Reply reply;
            var req = new Request { Method = ctx.Request.HttpMethod.ToUpperInvariant(), Path = ctx.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant() };
            try
            {
                ReadRequest(ctx.Request, req);
                reply = Route(req);
            }
            catch (Exception e)
            {
                reply = Error(500, 500, e.Message);
            }
            try
            {
                var res = ctx.Response;
                res.StatusCode = reply.Status;
                if (reply.Location != null) res.RedirectLocation = reply.Location;
                if (reply.ContentRange != null) res.AddHeader("Content-Range", reply.ContentRange);
                if (reply.File != null && req.Method != "HEAD")
                {
                    res.ContentType = "application/octet-stream";
                    res.ContentLength64 = reply.File.Length;
                    for (int at = 0; at < reply.File.Length; at += 4096)
                    {
                        if (reply.Slow && at > 0) System.Threading.Thread.Sleep(100); // a slow line: 40 KB/s, so that a download shows its progress
                        if (reply.BreakAt >= 0 && at >= reply.BreakAt) { res.Abort(); return; } // a broken line
                        res.OutputStream.Write(reply.File, at, Math.Min(4096, reply.File.Length - at));
                    }
                }
                else if (reply.Body != null && req.Method != "HEAD")
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.Body.ToJsonString(JsonOptions));
                    res.ContentType = "application/json; charset=utf-8";
                    res.ContentLength64 = bytes.Length;
                    res.OutputStream.Write(bytes, 0, bytes.Length);
                }
                res.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
            Logged?.Invoke($"{req.Method} /{req.Path} -> {reply.Status}");
        }

        // Parameters from the query and from a form or JSON body; the bearer token from Authorization.
        static void ReadRequest(HttpListenerRequest r, Request req)
        {
            req.Params.Add(HttpUtility.ParseQueryString(r.Url.Query));
            string auth = r.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) req.Bearer = auth.Substring(7).Trim();
            req.Range = r.Headers["Range"];
            if (!r.HasEntityBody) return;
            string body;
            using (var reader = new StreamReader(r.InputStream, r.ContentEncoding ?? Encoding.UTF8)) body = reader.ReadToEnd();
            string type = r.ContentType ?? "";
            if (type.Contains("json") || body.TrimStart().StartsWith("{") || body.TrimStart().StartsWith("["))
            {
                req.Json = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body);
                if (req.Json is JsonObject o)
                    foreach (var kv in o.Where(kv => kv.Value is JsonValue)) req.Params[kv.Key] = kv.Value.ToString();
            }
            else
            {
                req.Params.Add(HttpUtility.ParseQueryString(body));
            }
        }

        #endregion

        Reply Route(Request r)
        {
            string path = r.Path.StartsWith("gateway/") ? r.Path.Substring(8) : r.Path;
            switch (r.Method + " " + path)
            {
                case "HEAD ": case "GET ": return new Reply();
                case "POST oauth2/token": case "POST oauth2/access_token": case "POST oauth/token": return Token(r);
                case "GET oauth2/authorize": return Authorize(r);
                case "GET user/profile": return GetProfile(r);
                case "PUT user/profile": return PutProfile(r);
                case "POST user/profile": return PostProfile(r);
                case "GET user/nickavailable": return NickAvailable(r);
                case "POST user/signin/create": return CheckClient(r) ?? Register(r);
                case "POST user/signin/finishsocial": return CheckClient(r) ?? FinishSocial(r, r["access_token"]);
                case "POST user/signin/finishsignin": return CheckClient(r) ?? FinishSocial(r, r["verifier"] ?? r["token"]);
                case "PUT user/socials/activateaccount": return ActivateAccount(r);
                case "PUT user/gdpr": return Gdpr(r);
                case "GET user/ftpreckoning": return FtpReckoning(r);
                case "POST features": return Features(r);
                case "GET localization-resources": return Ok(Store.Translations());
            }
            var area = RouteContent(r, path) ?? WorkoutContent(r, path) ?? Subscription(r, path) ?? Media(r, path) ?? DeviceContent(r, path)
                       ?? Activities(r, path) ?? MultiplayerContent(r, path);
            if (area != null) return area;
            if (path == "ga" || path.StartsWith("ga/"))
            {
                lock (analytics) analytics.Add(r.Json?.ToJsonString() ?? "");
                return new Reply { Status = 204 };
            }
            if (r.Method == "GET" && path.StartsWith("update/")) return UpdateFile(path.Substring(7));
            var eventReply = Events(r, path);
            if (eventReply != null) return eventReply;
            // The CDN (AppConfig.CdnUrl = this server's /cdn): every image is the blank placeholder of the data folder.
            if (r.Method == "GET" && path.StartsWith("cdn/")) return new Reply { File = File.ReadAllBytes(Path.Combine(DataDir, "placeholder.png")) };
            string[] known = { "oauth2/token", "oauth2/access_token", "oauth/token", "oauth2/authorize", "user/profile", "user/nickavailable",
                "user/signin/create", "user/signin/finishsocial", "user/signin/finishsignin", "user/socials/activateaccount", "user/gdpr",
                "user/ftpreckoning", "features", "localization-resources" };
            if (known.Contains(path))
                return r.Method == "HEAD" ? new Reply() : Error(405, 405, $"Method {r.Method} is not allowed on /{r.Path}");
            return Error(404, 404, $"Not found: /{r.Path}");
        }

        #region OAuth2

        Reply Token(Request r)
        {
            if (!Store.CheckClient(r["client_id"], r["client_secret"]))
                return OAuthError(401, "invalid_client", "Client authentication failed");
            User u;
            switch (r["grant_type"])
            {
                case "password":
                    if (string.IsNullOrEmpty(r["username"]) || string.IsNullOrEmpty(r["password"]))
                        return OAuthError(400, "invalid_request", "Missing username or password");
                    u = Store.FindByLogin(r["username"]);
                    if (u == null || u.Password == null || u.Password != r["password"])
                        return OAuthError(400, "invalid_grant", "Bad credentials");
                    if (u.PasswordResetRequired)
                        return OAuthError(401, "invalid_grant", "PASSWORD_RESET_REQUIRED");
                    break;
                case "refresh_token":
                    u = Store.UseRefreshToken(r["refresh_token"]);
                    if (u == null) return OAuthError(400, "invalid_grant", "Invalid refresh token");
                    break;
                case "authorization_code":
                    u = Store.UseCode(r["code"], r["redirect_uri"], r["client_id"]);
                    if (u == null) return OAuthError(400, "invalid_grant", "Invalid authorization code");
                    break;
                default:
                    return OAuthError(400, "unsupported_grant_type", "Unsupported grant type: " + r["grant_type"]);
            }
            return Ok(Store.IssueTokens(u, r["scope"]));
        }

        // The sign-in page stand-in: signs in at once (Facebook: the seeded user linked to Facebook, or login_hint's;
        // otherwise login_hint + password) and redirects to the client's redirect_uri with a code.
        Reply Authorize(Request r)
        {
            string redirect = r["redirect_uri"];
            if (!Store.KnownClient(r["client_id"])) return OAuthError(400, "invalid_client", "Unknown client");
            if (!Uri.TryCreate(redirect, UriKind.Absolute, out var ru) || !ru.IsLoopback)
                return OAuthError(400, "invalid_request", "Invalid redirect_uri");
            var q = new List<string>();
            if (r["response_type"] != "code")
            {
                q.Add("error=unsupported_response_type");
            }
            else
            {
                string hint = r["login_hint"];
                User u = r["action_hint"] == "Facebook"
                    ? Store.FindBy(x => x.Facebook != null && (hint == null || Store.Same(x.Email, hint)))
                    : Store.FindBy(x => Store.Same(x.Email, hint) && x.Password != null && x.Password == r["password"]);
                if (u == null)
                {
                    q.Add("error=access_denied");
                    q.Add("error_description=" + Uri.EscapeDataString(r["action_hint"] == "Facebook" ? "No Facebook account linked" : "Sign-in failed"));
                }
                else
                {
                    q.Add("code=" + Store.NewCode(u, redirect, r["client_id"]));
                    q.Add("remember_me=" + (r["remember_me_hint"] == "yes" ? "1" : "0"));
                }
            }
            if (r["state"] != null) q.Add("state=" + Uri.EscapeDataString(r["state"]));
            return new Reply { Status = 302, Location = redirect + (redirect.Contains('?') ? "&" : "?") + string.Join("&", q) };
        }

        #endregion

        #region User

        // The user of the bearer token, or the 401 the client's OAuth2Client recognizes ("invalid_token": refresh, retry).
        Reply Authorized(Request r, out User u)
        {
            u = Store.UserOfAccessToken(r.Bearer, out string why);
            if (u != null) return null;
            return new Reply { Status = 401, Body = new JsonObject { ["error"] = "invalid_token", ["error_description"] = why, ["code"] = 401, ["message"] = why } };
        }

        // The profile with its images on this server's CDN path, as the API gives them on its CDN.
        JsonObject ProfileOf(User u)
        {
            JsonObject p;
            lock (Store) p = u.ToProfileJson();
            p["avatar"] ??= $"{Url}cdn/useravatar/{u.Id}/avatar_mobile.jpg";
            if (p["careerlevel"] is JsonObject career) career["logo_vertical"] ??= $"{Url}cdn/www/images/career/{career["order"]}_vertical.png";
            return p;
        }

        Reply CheckClient(Request r) =>
            Store.CheckClient(r["client_id"], r["client_secret"]) ? null : Bad("Unsupported client application.", InvalidClient);

        Reply GetProfile(Request r)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            lock (Store)
            {
                if (r["deviceid"] != null) u.DeviceId = r["deviceid"];
                if (r["devicename"] != null) u.DeviceName = r["devicename"];
            }
            return Ok(ProfileOf(u));
        }

        // Updates the stored profile from the fields sent (ApiOperationPutUser); answers the new lastupdate.
        Reply PutProfile(Request r)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            var error = Update(u, r);
            if (error != null) return error;
            Store.Touch(u);
            return Ok(JsonValue.Create(u.LastUpdate));
        }

        // With a bearer: updates the profile (and password) and answers new tokens; without: registers (ApiOperationPostUser).
        Reply PostProfile(Request r)
        {
            if (r.Bearer == null) return Register(r);
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            var error = Update(u, r);
            if (error != null) return error;
            if (!string.IsNullOrEmpty(r["password"])) lock (Store) u.Password = r["password"];
            Store.Touch(u);
            return Ok(new JsonObject { ["accesstoken"] = Store.IssueTokens(u), ["userprofile"] = ProfileOf(u) });
        }

        static readonly string[] TextFields = { "firstname", "lastname", "countryid", "skincolor", "jersey_color", "birthdate", "lang" };
        static readonly string[] NumberFields = { "weight", "height", "ftp", "jersey_id", "sportid" };

        Reply Update(User u, Request r)
        {
            string username = r["username"], email = string.IsNullOrWhiteSpace(r["email"]) ? null : r["email"], sex = r["sex"], units = r["units"];
            if (username != null && username.Trim().Length == 0) return Bad("The nickname must not be empty.");
            if (username != null && Store.FindBy(x => x != u && Store.Same(x.Username, username.Trim())) != null)
                return Bad("The nickname is already taken.", UsernameTaken);
            if (email != null && !IsEmail(email)) return Bad("Invalid email address.");
            if (email != null && Store.FindBy(x => x != u && Store.Same(x.Email, email)) != null)
                return Bad("The email address is already registered.", EmailTaken);
            if (sex != null && sex != "male" && sex != "female") return Bad("Invalid value of sex.");
            if (units != null && units != "metric" && units != "english-US") return Bad("Invalid value of units.");
            var numbers = new Dictionary<string, double>();
            foreach (var f in NumberFields.Where(f => !string.IsNullOrEmpty(r[f])))
            {
                if (!double.TryParse(r[f], NumberStyles.Float, CultureInfo.InvariantCulture, out double v) || v < 0)
                    return Bad($"Invalid value of {f}.");
                numbers[f] = v;
            }
            if (r["birthdate"] != null && !DateTime.TryParseExact(r["birthdate"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                return Bad("Invalid value of birthdate.");
            lock (Store)
            {
                if (username != null) u.Profile["username"] = username.Trim();
                if (email != null) u.Email = email.Trim();
                if (sex != null) u.Profile["sex"] = sex;
                if (units != null) u.Profile["units"] = units;
                foreach (var f in TextFields.Where(f => r[f] != null))
                    u.Profile[f] = f == "countryid" ? r[f].ToLowerInvariant() : r[f];
                foreach (var kv in numbers)
                    u.Profile[kv.Key] = kv.Key == "weight" ? JsonValue.Create(kv.Value) : JsonValue.Create((int)Math.Round(kv.Value));
            }
            return null;
        }

        static bool IsEmail(string s)
        {
            int at = s?.IndexOf('@') ?? -1;
            return at > 0 && s.IndexOf('.', at) > at + 1 && !s.EndsWith(".") && !s.Contains(' ');
        }

        // Sign-up (ApiOperationSignIn): a new account that has to complete its profile; answers its tokens and profile.
        Reply Register(Request r)
        {
            string email = r["email"]?.Trim(), password = r["password"];
            if (!IsEmail(email)) return Bad("Invalid email address.");
            if (string.IsNullOrEmpty(password)) return Bad("The password must not be empty.");
            if (Store.FindBy(x => Store.Same(x.Email, email)) != null) return Bad("The email address is already registered.", EmailTaken);
            if (r["username"] != null && Store.FindBy(x => Store.Same(x.Username, r["username"])) != null)
                return Bad("The nickname is already taken.", UsernameTaken);
            var probe = new User();
            var error = Update(probe, r);
            if (error != null) return error;
            var u = Store.Register(email, password, probe.Profile);
            return Ok(new JsonObject { ["accesstoken"] = Store.IssueTokens(u), ["newaccount"] = true, ["userprofile"] = ProfileOf(u) });
        }

        // Facebook (finishsocial: access_token) and Apple (finishsignin: verifier = identity token) sign-in: the token is
        // the identity; a known one signs its account in, a new one creates an account that has to complete its profile.
        Reply FinishSocial(Request r, string identity)
        {
            string service = r["service"];
            if (service != "Facebook" && service != "Apple") return Bad("Unsupported service: " + service);
            if (string.IsNullOrEmpty(identity)) return Bad("Invalid " + service + " token.", InvalidSocialToken);
            bool apple = service == "Apple";
            var u = Store.FindBy(x => (apple ? x.Apple : x.Facebook) == identity);
            bool created = u == null;
            if (created)
            {
                var profile = new JsonObject();
                if (r["firstname"] != null) profile["firstname"] = r["firstname"];
                if (r["lastname"] != null) profile["lastname"] = r["lastname"];
                u = Store.Register(null, null, profile, apple ? null : identity, apple ? identity : null);
            }
            lock (Store)
            {
                if (r["deviceid"] != null) u.DeviceId = r["deviceid"];
                if (r["devicename"] != null) u.DeviceName = r["devicename"];
            }
            return Ok(new JsonObject { ["accesstoken"] = Store.IssueTokens(u), ["newaccount"] = created, ["userprofile"] = ProfileOf(u) });
        }

        // Nickname availability: free when no other account has it (the caller's own one counts as free).
        Reply NickAvailable(Request r)
        {
            string name = r["username"]?.Trim();
            if (string.IsNullOrEmpty(name)) return Ok(JsonValue.Create(false));
            var me = Store.UserOfAccessToken(r.Bearer, out _);
            return Ok(JsonValue.Create(Store.FindBy(x => x != me && Store.Same(x.Username, name)) == null));
        }

        Reply ActivateAccount(Request r)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            lock (Store) u.Profile["accountset"] = true;
            Store.Touch(u);
            return Ok(JsonValue.Create(true));
        }

        Reply Gdpr(Request r)
        {
            var denied = Authorized(r, out var u);
            if (denied != null) return denied;
            if (!int.TryParse(r["userid"], out int id) || id != u.Id) return Error(403, 403, "The consent can be given only for the signed-in user.");
            if (r["approval"] != "1" && r["approval"] != "0") return Bad("Invalid value of approval.");
            lock (Store) u.Gdpr = r["approval"] == "1";
            Store.Save();
            return Ok(JsonValue.Create(true));
        }

        Reply FtpReckoning(Request r)
        {
            var denied = Authorized(r, out var u);
            return denied ?? Ok(JsonValue.Create(u.FtpReckoning));
        }

        #endregion

        #region Update

        // The self-update files in the data folder's update/ (the version file, the installer); names match in any case.
        // In a version file (.txt), {server} stands for this server's URL (without the final slash); other files come slowly.
        Reply UpdateFile(string name)
        {
            string dir = Path.Combine(DataDir, "update");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase)) : null;
            if (file == null) return Error(404, 404, "Not found: /update/" + name);
            bool text = file.EndsWith(".txt");
            byte[] bytes = text ? Encoding.UTF8.GetBytes(File.ReadAllText(file).Replace("{server}", Url.TrimEnd('/'))) : File.ReadAllBytes(file);
            return new Reply { File = bytes, Slow = !text };
        }

        #endregion

        #region Gateway

        // POST {"userId": N} (or {} before login) -> ["flagName", ...]
        Reply Features(Request r)
        {
            int? userId = int.TryParse(r["userId"], out int id) && id != -1 ? id : (int?)null;
            return Ok(Store.Features(userId));
        }

        #endregion
    }
}
