/*
 * Describes a route for listings: its name, length, climbing, slopes, rating, AR file and
 * available video qualities. Derived properties answer sport suitability, video and AR presence,
 * and per-lap length and climb. The lap values fall back to the whole-route values when no lap
 * value was set.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Category;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Route.Info
{
    [Serializable]
    public class RouteInfoData : CategoryItemDataBase
    {
        public string Name;
        public string CountryCode;
        public string VideoScreen;
        public string Profile;
        
        public int Version;
        public int Rating;
        public int RatingCount;

        public double Length;
        public int Upclimb;
        public double MaxSlope;
        public double AvgSlope;

        private double lapLength;
        private double lapUpclimb;

        public bool IsFavourite;
        
        public string ARFileUrl;
        public List<RouteVideoData> Videos;

        public bool SuitableForRunning;
        public bool SuitableForCycling;

        public bool IsMultiLap;
        
        /// <summary>
        /// Profiles other than Cycling and Running are always treated as suitable.
        /// </summary>
        public bool IsSuitableForSport(SportProfile profile)
        {
            switch (profile)
            {
                case SportProfile.Cycling:
                    return SuitableForCycling;
                case SportProfile.Running:
                    return SuitableForRunning;
                default:
                    return true;
            }
        }
        
        public bool HasVideo => Videos != null && Videos.Count > 0;
        public bool IsAr => !string.IsNullOrEmpty(ARFileUrl);

        /// <summary>
        /// Zero means unset. For example, with no lap length set and Length 12000 the result is
        /// 12000; after SetLapLength(4000) it is 4000. LapUpclimb falls back to Upclimb in the same
        /// way.
        /// </summary>
        public double LapLength => lapLength != 0 ? lapLength : Length;
        public double LapUpclimb => lapUpclimb != 0 ? lapUpclimb : Upclimb;

        public void SetLapLength(double lapLength)
        {
            this.lapLength = lapLength;
        }
        
        public void SetLapUpclimb(double lapUpclimb)
        {
            this.lapUpclimb = lapUpclimb;
        }
    }

    public class RouteVideoData
    {
        public const int MobileQuality = 540;
        public const int DesktopQuality = 720;
        public const int HdQuality = 1080;
        public const int QhdQuality = 1440;
        
        public bool IsOFlow;
        public int Quality;

        public string Url;
        public long Size;

        /// <summary>
        /// Each call builds a new array, so callers may change the result freely. The streaming
        /// list below is the same as this one minus QhdQuality.
        /// </summary>
        public static int[] AllQualitites()
        {
            return new[] { MobileQuality, DesktopQuality, HdQuality, QhdQuality };
        }

        public static int[] StreamingQualities()
        {
            return new[] { MobileQuality, DesktopQuality, HdQuality };
        }
    }
}
