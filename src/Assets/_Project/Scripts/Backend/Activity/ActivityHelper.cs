/*
 * Sorts samples into user zones and counts how many fall in each. The counts are then turned into
 * percentages, or into whole percentages whose rounding error is carried between zones. Zones are
 * taken in list order, and each zone's Value is its exclusive upper bound.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Activity
{
    public static class ActivityHelper
    {
        public static List<double> GetTimeInZones(List<UserZoneData> zones, List<double> samples)
        {
            var res = new double[zones.Count];
            // NaN samples are skipped, so they add to no zone and to no total.
            for (var i = 0; i < samples.Count; i++)
            {
                var sample = samples[i];
                if (!double.IsNaN(sample))
                {
                    var zone = GetZone(zones, sample);
                    // The zone gets one per sample, so the result counts samples, not seconds.
                    res[zone]++;
                }
            }

            return new List<double>(res);
        }

        public static List<double> GetPercentTimeInZones(List<UserZoneData> zones, List<double> samples)
        {
            var res = GetTimeInZones(zones, samples);
            // If every sample is NaN or the list is empty, the total stays 0 and each percentage
            // becomes NaN (0/0).
            double presampleCount = 0;
            foreach (var zone in res)
            {
                presampleCount += zone;
            }

            for (var i = 0; i < res.Count; i++)
            {
                res[i] = 100 * (res[i] / presampleCount);
            }

            return res;
        }

        public static List<int> GetIntegerPercentTimeInZones(List<UserZoneData> zones, List<double> samples)
        {
            var resDbl = GetPercentTimeInZones(zones, samples);
            double deficit = 0;
            var resInt = new int[resDbl.Count];
            // Walks from the last zone to the first and carries each rounding remainder into the
            // next zone. For example, 33.33, 33.33 and 33.34 give 33, then 34 (33.33+0.34), then
            // 33 (33.33-0.33), which sum to 100.
            for (var i = resDbl.Count - 1; i >= 0; i--)
            {
                var percent = resDbl[i];
                var diffInt = (int) Math.Round(percent + deficit);
                deficit = (percent + deficit) - diffInt;
                resInt[i] = diffInt;
            }

            return new List<int>(resInt);
        }

        /// <summary>
        /// Returns the first zone whose Value is above the sample. With zone values 100, 200 and
        /// 300, a value of 150 gives 1 and 350 gives 2, because values past every bound go to the
        /// last zone.
        /// </summary>
        public static int GetZone(List<UserZoneData> zones, double value)
        {
            for (var i = 0; i < zones.Count; i++)
            {
                if (value < zones[i].Value)
                {
                    return i;
                }
            }

            return zones.Count - 1;
        }
    }
}
