/*
 * Client-side race and rider state. OnlineRaceStatus numbers the same states as
 * ApiOnlineRaceStatus, each one higher, keeping 0 for Unknown, and it has no Active member.
 * OnlineRaceRiderData is a plain set of public fields describing one rider in a race.
 */
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.OnlineRace
{
    public enum OnlineRaceStatus
    {
        Unknown = 0,
        Planned = 1,
        Entering = 2,
        Running = 3,
        Finished = 4,
    }

    public class OnlineRaceRiderData
    {
        public int UserId;
        public string Name;
        public string AvatarUrl;
        public OnlineRaceRiderStatus Status;
        public string CountryCode;
        public string CarrerLevelName;
        public string CarrerLevelColor;
        public double Distance;
        public int Ftp;
        public UserGender Gender;
        public int Age;
        public int JerseyId;

        public string SkinColor;
        public string JerseyColor;
        
        public string CareerlevelLogoHorizontal;
    }

    public enum OnlineRaceRiderStatus
    {
        /// <summary>
        /// 0 is Unknown, which is also the value of a field that was never set.
        /// </summary>
        Unknown = 0,
        Registered = 1,
        Waiting = 2,
        Running = 3,
        Finished = 4,
        Dnf = 5,
        Dns = 6
    }
}
