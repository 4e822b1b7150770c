/*
 * Builds web links for the logged-in user. Each GetUrlFor method picks an action number and an
 * optional extra query parameter, then calls GetLoggedUrl. GetLoggedUrl adds the user name, a key
 * hashed from the current time and machine name, and a control key hashing the user name together
 * with that key. Both keys come from GetUrlKey through the hex MD5 helper and are lowercased. The
 * Facebook login and password reset links are built separately and carry no keys.
 */
using System;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Api
{
    public class SydenorUris
    {
        /// <summary>
        /// The numeric values, not the names, are sent as actionto, so renumbering a member changes
        /// the links produced.
        /// </summary>
        private enum SydenorUrlAction
        {
            TrainingDiary = 1,
            EditUser = 2,
            BuyOrExtendLicence = 5,
            CreateOnlineRace = 7,
            ShowChallenge = 8,
            ShowRouteDetail = 10,
            ShowUserDetail = 11,
            ShowWorkoutDetail = 12,
            ShowCareer = 13,
            FriendsManagement = 14,
            ShowOnlineRaceDetail = 15,
            ShowActivityDetail = 16,
            CloudSettings = 18,
        }

        public static string GetUrlForTrainingDiary(string loggedUserName) { return GetLoggedUrl(SydenorUrlAction.TrainingDiary, loggedUserName); }
        public static string GetUrlForEditUser(string loggedUserName) { return GetLoggedUrl(SydenorUrlAction.EditUser, loggedUserName); }
        public static string GetUrlForRouteDetail(string loggedUserName, int routeID) { return GetLoggedUrl(SydenorUrlAction.ShowRouteDetail, loggedUserName, string.Format("routeid={0}", routeID)); }
        public static string GetUrlForChallengeDetail(string loggedUserName, int challengeId) { return GetLoggedUrl(SydenorUrlAction.ShowChallenge, loggedUserName, $"challengeid={challengeId}"); }
        public static string GetUrlForCareerDetail(string loggedUserName) { return GetLoggedUrl(SydenorUrlAction.ShowCareer, loggedUserName); }
        public static string GetUrlForWorkoutDetail(string loggedUserName, int workoutID) { return GetLoggedUrl(SydenorUrlAction.ShowWorkoutDetail, loggedUserName, string.Format("workoutid={0}", workoutID)); }
        public static string GetUrlForFriendsManagement(string loggedUserName) { return GetLoggedUrl(SydenorUrlAction.FriendsManagement, loggedUserName); }
        public static string GetUrlForBuyOrExtendLicence(string loggedUserName) { return GetLoggedUrl(SydenorUrlAction.BuyOrExtendLicence, loggedUserName); }
        public static string GetUrlForActivityDetail(string loggedUserName, int activityId) { return GetLoggedUrl(SydenorUrlAction.ShowActivityDetail, loggedUserName, $"activityid={activityId}"); }

        //závod
        public static string GetUrlForCreateOnlineRace(string loggedUserName) { return GetLoggedUrl(SydenorUrlAction.CreateOnlineRace, loggedUserName); }
        public static string GetUrlForOnlineRaceDetail(string loggedUserName, int raceId) { return GetLoggedUrl(SydenorUrlAction.ShowOnlineRaceDetail, loggedUserName, $"raceid={raceId}"); }

        //cloud nastavení
        public static string GetUrlForCloudSettings(string loggedUserName) { return GetLoggedUrl(SydenorUrlAction.CloudSettings, loggedUserName); }

        //### NEW URL ###

        public static string GetUrlForUserDetail(string loggedUserName, string targetUserName = null)
        {
            // With no target, the link points at the logged user's own detail; for example,
            // GetUrlForUserDetail("a") adds targetuser=a.
            return GetLoggedUrl(SydenorUrlAction.ShowUserDetail, loggedUserName, "targetuser=" + (targetUserName ?? loggedUserName));
        }

        public static string GetUrlForFacebookLogin(OAuth2Config config, string redirectUri, string state)
        {
            // Values are concatenated as given, with no URL encoding here. ServerUri must end with
            // a slash for the oauth2/authorize path to join onto it directly.
            return String.Concat(
                config.ServerUri, "oauth2/authorize?response_type=code",
                "&client_id=", config.ClientId, "&scope=", config.Scope,
                "&redirect_uri=", redirectUri, "&state=", state,
                "&remember_me_hint=yes&action_hint=Facebook"
            );
        }

        //### RESET PASSWORD ###

        public static string GetUrlForPasswordReset()
        {
            return AppConfig.MyWeb + "/login/reset";
        }

        //### PRIVATE METODY ###

        static (string, string) GetUrlKey(string userName)
        {
            // Local time to the millisecond plus the machine name makes the key differ per call.
            // The millisecond part is not zero-padded, so 7 ms appends 7 rather than 007.
            DateTime now = DateTime.Now;
            var date = $"{now:yyyyMMddHHmmss}{now.Millisecond}{Environment.MachineName}";
            // Lowercasing also covers the machine name, so the hashed text does not depend on its
            // letter case.
            date = date.ToLower();
            var dateEncoded = GetHashStringFormatMD5(date);
            dateEncoded = dateEncoded.ToLower();
            // controlKey hashes the user name, then the lowercase date key, then a fixed suffix,
            // so it depends on both values that appear in the URL.
            var keyEncoded = GetHashStringFormatMD5($"{userName}{dateEncoded}<URL_KEY_SALT>");
            keyEncoded = keyEncoded.ToLower();
            // Both values are 32 lowercase hex characters, since MD5 yields 16 bytes.
            return (dateEncoded, keyEncoded);
        }

        static string GetLoggedUrl(SydenorUrlAction action, string loggedUser, string customParameter = null)
        {
            var tupUrlKey = GetUrlKey(loggedUser);
            var key = tupUrlKey.Item1;
            var controlKey = tupUrlKey.Item2;
            // An empty or null extra parameter adds nothing; otherwise it is appended after an
            // ampersand.
            if (string.IsNullOrEmpty(customParameter))
                customParameter = "";
            else
                customParameter = "&" + customParameter;

            int actionInt = (int)action;

            string url = $"{AppConfig.MyWeb}/redirect/access?actionto={actionInt}&username={loggedUser}&key={key}&controlKey={controlKey}{customParameter}";
            return url;
        }

        private static string GetHashStringFormatMD5(string st)
        {
            return GetHashStringFormatMD5(st, System.Text.Encoding.UTF8);
        }

        private static string GetHashStringFormatMD5(string st, System.Text.Encoding code)
        {
            System.Security.Cryptography.MD5 hashMD5 = System.Security.Cryptography.MD5.Create();
            hashMD5.Initialize();
            byte[] Bytes = hashMD5.ComputeHash(code.GetBytes(st));

            char A = ((char)('A'));
            char N = '0';

            // Writes each byte as two uppercase hex digits, high nibble first; for example, byte
            // 0x3F gives '3' then 'F' ('A' + 15 - 10). The builder starts with room for half the
            // final length and grows as needed.
            System.Text.StringBuilder Vr = new System.Text.StringBuilder(Bytes.Length);
            for (int i = 0; i < Bytes.Length; i++)
            {
                byte b = ((byte)((Bytes[i] & 0xF0) >> 4));
                if (b < 10)
                    Vr.Append((char)(N + b));
                else
                    Vr.Append((char)(A + b - 10));

                b = ((byte)(Bytes[i] & 0x0F));
                if (b < 10)
                    Vr.Append((char)(N + b));
                else
                    Vr.Append((char)(A + b - 10));
            }
            return Vr.ToString();
        }
    }
}
