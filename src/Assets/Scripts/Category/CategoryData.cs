/*
 * Category record with running and cycling flags, plus a check of whether a category fits a sport
 * profile, present both as an instance method and as an extension method.
 */
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Category
{
    public class CategoryData
    {
        public int Id;
        public string Name;
        public string PictureUrl;
        public bool SuitableForRunning;
        public bool SuitableForCycling;

        /// <summary>
        /// Cycling and Running map to their own flags; any other profile counts as suitable, so it
        /// matches every category.
        /// </summary>
        public bool IsSuitableForSport(SportProfile profile)
        {
            switch (profile)
            {
                case SportProfile.Cycling: return SuitableForCycling;
                case SportProfile.Running: return SuitableForRunning;
                default: return true;
            }
        }
    }

    public static class CategoryDataExtension
    {
        /// <summary>
        /// In normal call syntax the instance method of the same signature is chosen, so this body
        /// runs only when called as a static method.
        /// </summary>
        public static bool IsSuitableForSport(this CategoryData thiz, SportProfile profile)
        {
            switch (profile)
            {
                case SportProfile.Cycling: return thiz.SuitableForCycling;
                case SportProfile.Running: return thiz.SuitableForRunning;
                default: return true;
            }
        }
    }
}
