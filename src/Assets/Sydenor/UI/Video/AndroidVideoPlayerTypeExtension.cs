/*
 * Picks the AVPro player only when the OS string contains "android" and the model contains
 * "samsung" (both case-insensitive), and the version found in the OS string compares at least
 * "11"; each failed check returns the Unity player.
 */
using AiUnity.Common.Extensions;
using Sydenor.Backend.Updater;
using Sydenor.Backend.Utils;

namespace Sydenor.UI.Video
{
    public static class AndroidVideoPlayerTypeExtension
    {
        public const string OsVersionRegexPattern = @"\s(\d+\.)?(\d+\.)?(\d+)";
        private const string OsVersionName = "android";
        private const string AvProSupportedModel = "samsung";
        private const string AvProMinimalSupportedOsVersion = "11";

        public static AndroidVideoPlayerType GetPlayerType(string osVersion, string model)
        {
            if (!osVersion.ToLower().Contains(OsVersionName))
                return AndroidVideoPlayerType.UnityVideoPlayer;
            if (!model.ToLower().Contains(AvProSupportedModel))
                return AndroidVideoPlayerType.UnityVideoPlayer;
            var os = RegexUtils.FirstMatch(osVersion, OsVersionRegexPattern);
            // If no version number is found in the OS string, the Unity player is used.
            if (os.IsNullOrEmpty())
                return AndroidVideoPlayerType.UnityVideoPlayer;
            if (VersionComparer.Compare(os, AvProMinimalSupportedOsVersion, true) < 0)
                return AndroidVideoPlayerType.UnityVideoPlayer;

            return AndroidVideoPlayerType.AVProVideoPlayer;
        }
    }
}
