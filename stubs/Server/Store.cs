// Stand-in for the Sydenor API server: its in-memory store (users, OAuth2 clients and tokens, feature flags,
// translations), seeded from the JSON files in data/ and, when a state file is named, kept across restarts in it.
// Seeded users never have a subscription or a trial: only a test's own call (GiveSubscription/GiveTrial) gives one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Sydenor.Server
{
    /// <summary>A user account: the server-side fields, and the profile fields as /user/profile serves them.</summary>
    public sealed class User
    {
        // Keys of a user's JSON (seed or state file) that are not profile fields.
        internal static readonly string[] ServerKeys =
        {
            "userid", "email", "password", "facebook", "apple", "passwordresetrequired", "lastupdate", "ftpreckoning",
            "subscription", "subscription_type", "subscription_end", "trial_type", "trial_end", "gdpr", "deviceid", "devicename",
        };

        public int Id;
        public string Email;
        public string Password;
        /// <summary>The Facebook access token (identity) linked to this account, or null.</summary>
        public string Facebook;
        /// <summary>The Apple identity linked to this account, or null.</summary>
        public string Apple;
        public bool PasswordResetRequired;
        /// <summary>Unix seconds of the last profile change.</summary>
        public long LastUpdate;
        /// <summary>FTP estimated from the rides (0 = none).</summary>
        public int FtpReckoning;
        /// <summary>STANDARD or PREMIUM, null for none; the end in unix seconds.</summary>
        public string SubscriptionType;
        public long SubscriptionEnd;
        /// <summary>FIRSTRIDE, VERIFYEMAIL, TRIAL or TRIAL_DEVICE, null for none; the end in unix seconds.</summary>
        public string TrialType;
        public long TrialEnd;
        public bool? Gdpr;
        public string DeviceId;
        public string DeviceName;
        /// <summary>username, firstname, lastname, birthdate, sex, countryid, lang, units, weight, height, ftp, ...</summary>
        public JsonObject Profile = new JsonObject();

        public string Username => Profile["username"]?.ToString();

        internal static User FromJson(JsonObject o, bool seed)
        {
            var u = new User
            {
                Id = (int)o["userid"],
                Email = o["email"]?.ToString(),
                Password = o["password"]?.ToString(),
                Facebook = o["facebook"]?.ToString(),
                Apple = o["apple"]?.ToString(),
                PasswordResetRequired = (bool?)o["passwordresetrequired"] ?? false,
                LastUpdate = (long?)o["lastupdate"] ?? Store.Now,
                FtpReckoning = (int?)o["ftpreckoning"] ?? 0,
                Gdpr = (bool?)o["gdpr"],
                DeviceId = o["deviceid"]?.ToString(),
                DeviceName = o["devicename"]?.ToString(),
            };
            if (!seed)
            {
                u.SubscriptionType = o["subscription_type"]?.ToString();
                u.SubscriptionEnd = (long?)o["subscription_end"] ?? 0;
                u.TrialType = o["trial_type"]?.ToString();
                u.TrialEnd = (long?)o["trial_end"] ?? 0;
            }
            foreach (var kv in o)
            {
                if (!ServerKeys.Contains(kv.Key))
                    u.Profile[kv.Key] = kv.Value?.DeepClone();
            }
            return u;
        }

        internal JsonObject ToJson()
        {
            var o = (JsonObject)Profile.DeepClone();
            o["userid"] = Id; o["email"] = Email; o["password"] = Password; o["facebook"] = Facebook; o["apple"] = Apple;
            o["passwordresetrequired"] = PasswordResetRequired; o["lastupdate"] = LastUpdate; o["ftpreckoning"] = FtpReckoning;
            o["subscription_type"] = SubscriptionType; o["subscription_end"] = SubscriptionEnd;
            o["trial_type"] = TrialType; o["trial_end"] = TrialEnd;
            o["gdpr"] = Gdpr; o["deviceid"] = DeviceId; o["devicename"] = DeviceName;
            return o;
        }

        /// <summary>The user as UserDataFactory.ParseUser reads it.</summary>
        internal JsonObject ToProfileJson()
        {
            var p = (JsonObject)Profile.DeepClone();
            p["userid"] = Id;
            p["lastupdate"] = LastUpdate;
            p["email"] = Email;
            Default(p, "username", "user" + Id);
            Default(p, "sex", "male");
            Default(p, "birthdate", "1987-01-01");
            Default(p, "countryid", "us");
            Default(p, "lang", "en");
            Default(p, "units", "metric");
            Default(p, "weight", 75);
            Default(p, "height", 180);
            Default(p, "ftp", 200);
            Default(p, "skincolor", "E0AB69");
            Default(p, "jersey_id", 0);
            Default(p, "jersey_color", "FACF05");
            Default(p, "limited", false);
            Default(p, "emailvalidated", true);
            Default(p, "active", 1);
            Default(p, "accountset", true);
            Default(p, "roles", new JsonArray());
            Default(p, "careerlevel", new JsonObject { ["order"] = 1, ["name"] = "Rookie", ["levelscount"] = 20, ["color"] = "8DC63F" });
            long now = Store.Now;
            p["subscription"] = new JsonObject
            {
                ["type"] = SubscriptionType != null && SubscriptionEnd > now ? SubscriptionType : "NONE",
                ["remainingtime"] = SubscriptionType != null ? Math.Max(0, SubscriptionEnd - now) : 0,
                ["deviceallowed"] = true,
                ["trial"] = new JsonObject
                {
                    ["type"] = TrialType != null && TrialEnd > now ? TrialType : "NONE",
                    ["remainingtime"] = TrialType != null ? Math.Max(0, TrialEnd - now) : 0,
                },
            };
            p["zones"] = Zones((int)Num(p["ftp"]), (string)p["birthdate"]);
            return p;
        }

        // Upper bounds of the zones (the client's GetZone: value < bound): power from the FTP, heart rate from 220 - age.
        static JsonObject Zones(int ftp, string birthDate)
        {
            string[] colors = { "A0A0A0", "2D9CDB", "27AE60", "F2C94C", "F2994A", "EB5757", "9B51E0" };
            var power = new JsonArray();
            double[] pf = { 0.55, 0.75, 0.90, 1.05, 1.20, 1.50 };
            for (int i = 0; i < pf.Length; i++)
                power.Add(new JsonObject { ["color"] = colors[i], ["abs"] = (int)Math.Round(ftp * pf[i]) });
            power.Add(new JsonObject { ["color"] = colors[6], ["abs"] = Math.Max(2000, ftp * 3) });
            int age = DateTime.TryParse(birthDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var born)
                ? Math.Max(10, DateTime.UtcNow.Year - born.Year) : 35;
            int maxHr = 220 - age;
            var hr = new JsonArray();
            double[] hf = { 0.6, 0.7, 0.8, 0.9, 1.0 };
            for (int i = 0; i < hf.Length; i++)
                hr.Add(new JsonObject { ["color"] = colors[i + 1], ["abs"] = (int)Math.Round(maxHr * hf[i]) });
            return new JsonObject { ["hr"] = hr, ["power"] = power };
        }

        static void Default(JsonObject p, string key, JsonNode value)
        {
            if (p[key] == null) p[key] = value;
        }

        internal static double Num(JsonNode n) => n == null ? 0 : double.Parse(n.ToString(), CultureInfo.InvariantCulture);
    }

    /// <summary>The server's data. Thread-safe: every member locks the store.</summary>
    public sealed partial class Store
    {
        public const int AccessTokenLifetime = 3600;
        const int CodeLifetime = 600;

        readonly List<User> users = new List<User>();
        readonly Dictionary<string, string> clients = new Dictionary<string, string>();
        readonly Dictionary<string, (int UserId, long Expires)> accessTokens = new Dictionary<string, (int, long)>();
        readonly Dictionary<string, int> refreshTokens = new Dictionary<string, int>();
        readonly Dictionary<string, (int UserId, string RedirectUri, string ClientId, long Expires)> codes = new Dictionary<string, (int, string, string, long)>();
        JsonObject features = new JsonObject();
        JsonNode translations = new JsonArray();
        readonly string statePath;

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        internal Store(string dataDir, string statePath)
        {
            this.statePath = statePath;
            foreach (var c in Read(dataDir, "clients.json")?.AsArray() ?? new JsonArray())
                clients[c["client_id"].ToString()] = c["client_secret"]?.ToString() ?? "";
            features = Read(dataDir, "features.json")?.AsObject() ?? features;
            translations = Read(dataDir, "translations.json") ?? translations;
            LoadEvents(dataDir);
            JsonObject state = statePath != null && File.Exists(statePath) ? JsonNode.Parse(File.ReadAllText(statePath)).AsObject() : null;
            LoadContent(dataDir, state);
            LoadWorkouts(dataDir, state);
            if (state == null)
            {
                foreach (var u in Read(dataDir, "users.json")?.AsArray() ?? new JsonArray())
                    users.Add(User.FromJson(u.AsObject(), seed: true));
                return;
            }
            foreach (var u in state["users"].AsArray())
                users.Add(User.FromJson(u.AsObject(), seed: false));
            foreach (var kv in state["refresh"].AsObject())
                refreshTokens[kv.Key] = (int)kv.Value;
        }

        static JsonNode Read(string dir, string name)
        {
            string path = Path.Combine(dir, name);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }) : null;
        }

        // Writes users and refresh tokens to the state file (if any) so that remembered logins survive a restart.
        internal void Save()
        {
            if (statePath == null) return;
            lock (this)
            {
                var refresh = new JsonObject();
                foreach (var kv in refreshTokens) refresh[kv.Key] = kv.Value;
                var state = new JsonObject { ["users"] = new JsonArray(users.Select(u => (JsonNode)u.ToJson()).ToArray()), ["refresh"] = refresh, ["content"] = ContentState(), ["workouts"] = WorkoutState() };
                File.WriteAllText(statePath, state.ToJsonString());
            }
        }

        static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        #region Test hooks and lookups

        public IReadOnlyList<User> Users { get { lock (this) return users.ToList(); } }

        /// <summary>Adds a ready account (profile complete, email validated, no subscription).</summary>
        public User AddUser(string email, string password, string username, string facebook = null, string apple = null)
        {
            User u;
            lock (this)
            {
                u = new User { Id = NextId(), Email = email, Password = password, Facebook = facebook, Apple = apple, LastUpdate = Now };
                u.Profile["username"] = username;
                u.Profile["accountset"] = true;
                users.Add(u);
            }
            Save();
            return u;
        }

        /// <summary>Gives a subscription (STANDARD or PREMIUM) for the given time. Only tests call this.</summary>
        public void GiveSubscription(int userId, string type = "PREMIUM", int seconds = 30 * 24 * 3600)
        {
            lock (this) { var u = FindById(userId); u.SubscriptionType = type; u.SubscriptionEnd = Now + seconds; }
            Save();
        }

        /// <summary>Gives a trial (TRIAL, TRIAL_DEVICE, FIRSTRIDE, VERIFYEMAIL) for the given time. Only tests call this.</summary>
        public void GiveTrial(int userId, string type = "TRIAL", int seconds = 7 * 24 * 3600)
        {
            lock (this) { var u = FindById(userId); u.TrialType = type; u.TrialEnd = Now + seconds; }
            Save();
        }

        /// <summary>Revokes every token of the user (a force logout: the next call and refresh are refused).</summary>
        public void RevokeTokens(int userId)
        {
            lock (this)
            {
                foreach (var t in accessTokens.Where(kv => kv.Value.UserId == userId).Select(kv => kv.Key).ToList()) accessTokens.Remove(t);
                foreach (var t in refreshTokens.Where(kv => kv.Value == userId).Select(kv => kv.Key).ToList()) refreshTokens.Remove(t);
            }
            Save();
        }

        /// <summary>Makes every access token expired, so that clients must use their refresh tokens.</summary>
        public void ExpireAccessTokens()
        {
            lock (this)
            {
                foreach (var t in accessTokens.Keys.ToList()) accessTokens[t] = (accessTokens[t].UserId, 0);
            }
        }

        public User FindById(int id) { lock (this) return users.FirstOrDefault(u => u.Id == id); }

        /// <summary>Finds a user by email or nickname (case-insensitive).</summary>
        public User FindByLogin(string login)
        {
            lock (this)
                return users.FirstOrDefault(u => Same(u.Email, login)) ?? users.FirstOrDefault(u => Same(u.Username, login));
        }

        internal User FindBy(Func<User, bool> match) { lock (this) return users.FirstOrDefault(match); }

        internal static bool Same(string a, string b) => !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        int NextId() => users.Count == 0 ? 1001 : users.Max(u => u.Id) + 1;

        #endregion

        #region Accounts

        /// <summary>Creates an account that still has to complete its profile (accountset false).</summary>
        internal User Register(string email, string password, JsonObject profile, string facebook = null, string apple = null)
        {
            User u;
            lock (this)
            {
                u = new User { Id = NextId(), Email = email, Password = password, Facebook = facebook, Apple = apple, LastUpdate = Now, Profile = profile };
                if (string.IsNullOrEmpty(u.Username)) u.Profile["username"] = "user" + u.Id;
                u.Profile["accountset"] = false;
                u.Profile["emailvalidated"] = false;
                users.Add(u);
            }
            Save();
            return u;
        }

        internal void Touch(User u)
        {
            lock (this) u.LastUpdate = Math.Max(Now, u.LastUpdate + 1);
            Save();
        }

        #endregion

        #region OAuth2

        internal bool CheckClient(string id, string secret)
        {
            lock (this) return id != null && clients.TryGetValue(id, out var s) && s == (secret ?? "");
        }

        internal bool KnownClient(string id) { lock (this) return id != null && clients.ContainsKey(id); }

        /// <summary>A new access and refresh token for the user, as the token endpoint answers.</summary>
        internal JsonObject IssueTokens(User u, string scope = null)
        {
            string access = NewToken(), refresh = NewToken();
            lock (this)
            {
                accessTokens[access] = (u.Id, Now + AccessTokenLifetime);
                refreshTokens[refresh] = u.Id;
            }
            Save();
            var o = new JsonObject
            {
                ["access_token"] = access, ["token_type"] = "Bearer", ["expires_in"] = AccessTokenLifetime,
                ["refresh_token"] = refresh, ["userid"] = u.Id,
            };
            if (!string.IsNullOrEmpty(scope)) o["scope"] = scope;
            return o;
        }

        /// <summary>Takes a refresh token (it is used up: the answer holds a new one); null if unknown.</summary>
        internal User UseRefreshToken(string token)
        {
            User u = null;
            lock (this)
            {
                if (token != null && refreshTokens.Remove(token, out int id)) u = FindById(id);
            }
            Save();
            return u;
        }

        /// <summary>The user of a bearer token; null with <paramref name="why"/> when missing, unknown or expired.</summary>
        internal User UserOfAccessToken(string token, out string why)
        {
            lock (this)
            {
                why = null;
                if (string.IsNullOrEmpty(token)) { why = "Missing access token"; return null; }
                if (!accessTokens.TryGetValue(token, out var t)) { why = "Invalid access token"; return null; }
                if (t.Expires <= Now) { why = "The access token expired"; return null; }
                return FindById(t.UserId);
            }
        }

        internal string NewCode(User u, string redirectUri, string clientId)
        {
            string code = NewToken();
            lock (this) codes[code] = (u.Id, redirectUri, clientId, Now + CodeLifetime);
            return code;
        }

        /// <summary>Takes an authorization code (single use); null if unknown, expired or issued for another redirect/client.</summary>
        internal User UseCode(string code, string redirectUri, string clientId)
        {
            lock (this)
            {
                if (code == null || !codes.Remove(code, out var c)) return null;
                return c.Expires > Now && c.RedirectUri == redirectUri && c.ClientId == clientId ? FindById(c.UserId) : null;
            }
        }

        #endregion

        #region Gateway

        /// <summary>Feature flags: byUserId[id], else users (for a known user), else anonymous.</summary>
        internal JsonArray Features(int? userId)
        {
            lock (this)
            {
                JsonNode list = null;
                if (userId != null && FindById(userId.Value) != null)
                    list = features["byUserId"]?[userId.Value.ToString(CultureInfo.InvariantCulture)] ?? features["users"];
                list ??= features["anonymous"];
                return (JsonArray)(list?.DeepClone() ?? new JsonArray());
            }
        }

        internal JsonNode Translations() { lock (this) return translations.DeepClone(); }

        /// <summary>Sets the flags of one group of features.json (anonymous, users); returns the group's previous flags.</summary>
        public string[] SetFeatures(string group, params string[] flags)
        {
            lock (this)
            {
                var old = features[group]?.AsArray().Select(f => f.ToString()).ToArray() ?? new string[0];
                features[group] = new JsonArray(flags.Select(f => (JsonNode)f).ToArray());
                return old;
            }
        }

        /// <summary>Replaces what /localization-resources serves (Localazy shape, as translations.json); returns the previous JSON.</summary>
        public string SetTranslations(string json)
        {
            lock (this)
            {
                string old = translations.ToJsonString();
                translations = JsonNode.Parse(json);
                return old;
            }
        }

        #endregion
    }
}
