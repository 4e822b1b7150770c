/*
 * Holds one jersey's catalog fields and derives three things from them: whether a gender may use
 * it, a platform-specific texture URL and a string key.
 */
using Sydenor.Backend.Platform;
using Sydenor.Backend.User;

namespace Sydenor.Backend.AR
{
    public class ARJerseyData
    {
        public int Id;
        public string TextureUrl;
        public string ImageUrl;
        public string Name;
        public int CareerLevel;
        public bool Locked;
        public int GenderMask;
        public bool Career
        {
            get
            {
                return (CareerLevel >= 0);
            }
        }

        public bool IsAvailableForGender(UserGender gender)
        {            
            // Bit n of GenderMask stands for the gender whose enum value is n, so a mask of 3
            // allows the genders with values 0 and 1.
            return (this.GenderMask & (1 << (int)(gender))) > 0;
        }

        public string GetUrl()
        {
            return TextureUrl + "_male_" + PlatformMethods.GetPlatform().ToLower();
        }

        public string GetKey()
        {
            return string.Format("{0}", Id);
        }
    }
}
