/*
 * Serializable user profile, stored by UserDao and built from server JSON by UserDataFactory,
 * holding identity, body metrics, appearance, roles, zones and subscription. Its static members
 * give the role names that mark advanced users and the value limits with defaults for weight,
 * height and FTP. The constants give the default strings sent when creating an account.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User
{
    [Serializable]
    public class UserData : BaseData
    {
        /// <summary>
        /// Having any one of these roles in Roles makes IsAdvancedUser return true. The list is
        /// public and mutable, so changing it alters that check everywhere.
        /// </summary>
        [NonSerialized]
        public static List<string> AdvancedMemberRoles = new List<string>()
        {
            "advanced",
            "admin",
            "manager"
        };

        /// <summary>
        /// Weight ranges 20 to 150 with default 75, converted between kilograms and pounds. Height
        /// ranges 100 to 300 with default 180, between centimeters and inches. FTP ranges 50 to 500
        /// with default 200.
        /// </summary>
        [NonSerialized]
        public static readonly DoubleMinMaxDefault MmdWeight = new DoubleMinMaxDefault(20, 150, 75, UnitConverter.ConvertMass, Unit.Kilogram, Unit.Pound);
        [NonSerialized]
        public static readonly DoubleMinMaxDefault MmdHeight = new DoubleMinMaxDefault(100, 300, 180, UnitConverter.ConvertLength, Unit.Centimeter, Unit.Inch);
        [NonSerialized]
        public static readonly MinMaxDefault<int> MmdFtp = new MinMaxDefault<int>(50, 500, 200);
        
        public const string DefaultSkinColor = "E0AB69";
        public const string DefaultJerseyColor = "FACF05";
        public const string DefaultBirthDate = "1987-01-01";
        public const string DefaultSex = "male";
        public const string DefaultCountryId = "us";
        public const int DefaultSportId = 19;

        /// <summary>
        /// Unix timestamp of the last change, pushed forward by SetLastUpdateAsLocallyChanged on
        /// local edits.
        /// </summary>
        public long LastUpdate;
        public string Username;
        public string FirstName;
        public string LastName;
        public string BirthDate;
        public UserGender Gender;
        public string AvatarUrl;
        public string Email;
        public bool EmailVerified;
        public bool Active;
        public string CountryCode;
        public string LanguageCode;
        public UnitSystem UnitSystem;

        public float Weight;
        public int Height;

        /// <summary>
        /// Functional threshold power.
        /// </summary>
        public int Ftp;

        public string JerseyColor = DefaultJerseyColor;
        public string SkinColor = DefaultSkinColor;

        public int JerseyId;
        public bool IsLimited;
        public UserCareerData Career;
        public List<string> Roles;

        public List<UserZoneData> HrZones;
        public List<UserZoneData> PowerZones;

        public UserSubscriptionData Subscription;
        
        //
        // background team name or null
        //
        public string Team;

        // flag that data is complete and not pending for completion
        public bool AccountSet = true;
    }
}
