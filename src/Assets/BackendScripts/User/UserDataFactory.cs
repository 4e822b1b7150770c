/*
 * Turns the user JSON returned by the backend into a UserData object. Nested career, subscription,
 * roles, and heart rate and power zone data are filled in through private helpers. Missing scalar
 * fields get fixed defaults, and unrecognized string codes map to fallback enum values instead of
 * failing. The subscription's LastServerUpdate is left at 0 here; UserManager stamps it after an
 * API fetch.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Api;
using Sydenor.Backend.User.Subscription;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User
{
    public static class UserDataFactory
    {
        public static UserData ParseUser(IDictionary<string, object> json)
        {
            var user = new UserData
            {
                Id = json.GetInt("userid", 0),
                LastUpdate = json.GetLong("lastupdate", 0L),
                Username = json.GetString("username"),
                LastName = json.GetString("lastname"),
                FirstName = json.GetString("firstname"),
                BirthDate = json.GetString("birthdate", "1987-01-01"),
                Gender = ParseGender(json.GetString("sex", "male")),
                AvatarUrl = json.GetString("avatar"),
            };
            // The country code is lowercased. The null-conditional keeps a null result from
            // GetString from throwing.
            user.CountryCode = json.GetString("countryid", "us")?.ToLowerInvariant();
            user.LanguageCode = json.GetString("lang", "en");
            user.UnitSystem = ParseUnitSystem(json.GetString("units"));
            // Weight and height fall back to the UserData defaults. Only FTP is additionally
            // passed through MmdFtp.GetValidOrDefault.
            user.Weight = json.GetFloat("weight", (float) UserData.MmdWeight.Default);
            user.Height = json.GetInt("height", (int) UserData.MmdHeight.Default);
            user.Ftp = UserData.MmdFtp.GetValidOrDefault(json.GetInt("ftp", UserData.MmdFtp.Default));
            // The skin and jersey colors use fixed hex fallbacks when their fields are absent.
            user.SkinColor = json.GetString("skincolor") ?? "E0AB69";
            user.JerseyId = json.GetInt("jersey_id", 0);
            user.JerseyColor = json.GetString("jersey_color") ?? "FACF05";
            user.IsLimited = json.GetBool("limited", false);
            user.Email = json.GetString("email");
            // Email counts as verified when the field is missing.
            user.EmailVerified = json.GetBool("emailvalidated", true);
            // Active requires the value to be exactly 1. A missing value or any other number gives
            // false.
            user.Active = json.GetInt("active", 0) == 1;
            user.Team = json.GetString("team");
            user.Career = ParseCareer(json.GetJsonObject("careerlevel"));
            user.Subscription = ParseSubscription(json.GetJsonObject("subscription"));
            user.Roles = ParseRoles(json.GetJsonArray("roles"));
            // The zones object holds separate hr and power arrays, and each is parsed into its own
            // list of zone entries.
            var zones = json.GetJsonObject("zones");
            user.HrZones = ParseZones(zones.GetJsonArray("hr"));
            user.PowerZones = ParseZones(zones.GetJsonArray("power"));
            user.AccountSet = json.GetBool("accountset", false);
            return user;
        }

        public static UserGender ParseGender(string strSex)
        {
            return strSex == "female" ? UserGender.Female : UserGender.Male;
        }

        private static UnitSystem ParseUnitSystem(string strSex)
        {
            // Only the exact string metric selects Metric. Null or any other value yields English.
            return strSex == "metric" ? UnitSystem.Metric : UnitSystem.English;
        }

        private static UserCareerData ParseCareer(IDictionary<string, object> json)
        {
            return new UserCareerData
            {
                Order = json.GetInt("order", 0),
                Name = json.GetString("name"),
                LogoHorizontalUrl = json.GetString("logo_horizontal"),
                LogoVerticalUrl = json.GetString("logo_vertical"),
                LevelsCount = json.GetInt("levelscount", 0),
                CurrentLevelColor = json.GetString("color"),
            };
        }

        private static List<string> ParseRoles(IList<object> json)
        {
            // Cast requires every role element to be a string. A non-string element throws
            // InvalidCastException when ToList enumerates the list.
            return json.Cast<string>().ToList();
        }

        private static List<UserZoneData> ParseZones(IList<object> json)
        {
            return json.ParseList(ParseZone);
        }

        private static UserZoneData ParseZone(IDictionary<string, object> json)
        {
            return new UserZoneData
            {
                Color = json.GetString("color"),
                Value = json.GetInt("abs", 0)
            };
        }

        private static UserSubscriptionData ParseSubscription(IDictionary<string, object> json)
        {
            // DeviceAllowed defaults to true when absent, matching the field initializer.
            UserSubscriptionData subscription = new UserSubscriptionData
            {
                Type = ParseSubscriptionType(json.GetString("type")),
                RemainingTime = json.GetInt("remainingtime", 0),
                DeviceAllowed = json.GetBool("deviceallowed", true),
            };

            // The trial values go into the UserTrialData instance created by the
            // UserSubscriptionData field initializer.
            IDictionary<string, object> trialJson = json.GetJsonObject("trial");
            subscription.Trial.Type = ParseTrialType(trialJson.GetString("type"));
            subscription.Trial.RemainingTime = trialJson.GetInt("remainingtime", 0);
            
            return subscription;
        }

        /// <summary>
        /// Matching is exact and case-sensitive against upper-case codes. Null or anything else
        /// gives None.
        /// </summary>
        private static UserSubscriptionType ParseSubscriptionType(string value)
        {
            if (value != null)
            {
                switch (value)
                {
                    case "STANDARD": return UserSubscriptionType.Standard;
                    case "PREMIUM": return UserSubscriptionType.Premium;
                }
            }

            return UserSubscriptionType.None;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Null or an unknown code gives None, which
        /// UserSubscriptionHelper treats as having no trial.
        /// </summary>
        private static UserTrialType ParseTrialType(string value)
        {
            if (value != null)
            {
                switch (value)
                {
                    case "FIRSTRIDE": return UserTrialType.FirstRide;
                    case "VERIFYEMAIL": return UserTrialType.VerifyEmail;
                    case "TRIAL": return UserTrialType.Trial;
                    case "TRIAL_DEVICE": return UserTrialType.TrialDevice;
                }
            }

            return UserTrialType.None;
        }
    }
}
