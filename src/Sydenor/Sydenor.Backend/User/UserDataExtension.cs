/*
 * Extension helpers over UserData and zone lists: zone lookup by threshold, and career color
 * parsing with a logged fallback. It also holds permission checks that combine roles with build
 * flags, and a LastUpdate bump for local edits.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Utils;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.UI;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.Backend.User
{
    public static class UserDataExtension
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Get user zone from zones. If zone not founded return the last zone.
        /// </summary>
        public static int GetZone(this IReadOnlyList<UserZoneData> zones, double value)
        {
            // Returns the first zone whose Value is greater than the input. With values 100, 150
            // and 200, an input of 120 gives 1 and 250 falls through to 2. An empty list returns
            // -1.
            for (var i = 0; i < zones.Count; i++)
            {
                if (value < zones[i].Value)
                    return i;
            }
            
            return zones.Count - 1;
        }
        
        public static bool TryGetCareerLevelColor(this UserData data, out Color levelColor)
        {
            try
            {
                // Any exception here, a null Career or color included, is caught. The log line
                // uses ?. so it does not throw again, and the output falls back to dark gray.
                levelColor = data.Career.CurrentLevelColor.FromHex();
                return true;
            }
            catch (System.Exception e)
            {
                log.Error(e, $"Unable to parse {nameof(UserCareerData.CurrentLevelColor)}, " +
                $"user {data.Username} [{data.Id}]:" + $" {data.Career?.CurrentLevelColor}");
                levelColor = Colors.DarkGray;
                return false;
            }
        }

        public static bool IsAdvancedUser(this UserData data)
        {
            if (data.Roles == null)
                return false;
            
            return data.Roles.Intersect(UserData.AdvancedMemberRoles).Any();
        }

        internal static void SetLastUpdateAsLocallyChanged(this UserData data)
        {
            long ts = DateTimeUtils.UnixTimestamp;

            // if there were multiple save operations in the same second,
            // increment last update timestamp
            if (data.LastUpdate >= ts)
            {
                data.LastUpdate++;
            }
            else
            {
                data.LastUpdate = ts;
            }
        }

        public static bool CanChangeBikeSource(this UserData data)
        {
            return !BuildConfig.IsMonitoringApp && data.IsAdvancedUser();
        }

        public static bool CanUseSimulators(this UserData data)
        {
            return BuildConfig.IsDebug || data.IsAdvancedUser();
        }

        public static bool CanShowRouteHash(this UserData data)
        {
            return BuildConfig.IsDebug || data.IsAdvancedUser();
        }
    }
}
