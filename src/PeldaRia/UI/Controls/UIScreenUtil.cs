using UnityEngine;

namespace PeldaRia.UI.Util
{
    /// <summary>
    /// Screen helpers.
    /// </summary>
    public static class UIScreenUtil
    {
        /// <summary>
        /// Gets the platform whose screen variants are shown: iPhone is Mobile, Apple TV is TvOS, every other
        /// player (Android included) is Desktop. In the editor, <see cref="UIScreen.EditorPlatformType"/> decides if set.
        /// </summary>
        /// <returns>Platform type.</returns>
        public static PlatformType Platform()
        {
            if (BuildConfig.IsEditor && UIScreen.EditorPlatformType.HasValue)
            {
                return UIScreen.EditorPlatformType.Value;
            }

            if (BuildConfig.IsIOs)
            {
                return PlatformType.Mobile;
            }

            if (BuildConfig.IsTvOs)
            {
                return PlatformType.TvOS;
            }

            return PlatformType.Desktop;
        }
    }
}
