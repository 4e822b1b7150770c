/*
 * Per-rider record filled by EventDataFactory from online race "racers" and group ride
 * "participants" entries. Status falls back to Unknown when missing, and the color strings fall
 * back to a fixed default.
 */
using Sydenor.Backend.User;

namespace Sydenor.Backend.Event {
    public class EventRiderData {

        public int UserId;
        public string Name;
        public string FirstName;
        public string LastName;
        public string TeamName;
        public string AvatarUrl;
        public EventRiderStatus Status;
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
}
