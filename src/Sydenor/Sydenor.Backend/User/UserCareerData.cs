/*
 * Serializable career summary held by UserData; CurrentLevelColor is a hex string that
 * TryGetCareerLevelColor parses.
 */
using System;

namespace Sydenor.Backend.User
{
    [Serializable]
    public class UserCareerData
    {
        public int Order;
        public string Name;
        public string LogoHorizontalUrl;
        public string LogoVerticalUrl;
        public int LevelsCount;
        public string CurrentLevelColor;
    }
}
