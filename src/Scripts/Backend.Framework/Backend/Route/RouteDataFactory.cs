/*
 * Turns parsed JSON (string-keyed dictionaries and lists of objects) into route data records. The
 * public entry points take a list or a single object and hand each element to a private parser for
 * that shape through JsonConvertor.ParseList; nested objects and arrays are handled by calling
 * further parsers. ParseInfo is shared by the route list, recommendation and detail parsers, so a
 * detail payload carries its own summary fields at top level. Some element parsers return null to
 * reject an entry, such as an invalid video or a point of interest that is not a split.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Sydenor.Backend.Api;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Recommendation;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Route
{
    public static class RouteDataFactory
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public static IReadOnlyList<RouteInfoData> ParseInfoList(IEnumerable<object> json)
        {
            return JsonConvertor.ParseList(json, ParseInfo);
        }
        
        public static IReadOnlyList<RouteRecommendationData> ParseRecommended(IEnumerable<object> json)
        {
            // The method group resolves to the private dictionary overload below, which parses one
            // recommendation entry.
            return JsonConvertor.ParseList(json, ParseRecommended);
        }
        
        private static RouteRecommendationData ParseRecommended(IDictionary<string, object> json)
        {
            return new RouteRecommendationData
            {
                Route = ParseInfo(json.GetJsonObject("route")),
                Reason = ParseRecommendationType(json.GetString("reason")),
                ReasonAttributes = ParseRecommendationReasonAttributes(json.GetJsonObject("reason_attributes"))
            };
        }

        private static RecommendationType ParseRecommendationType(string str)
        {
            // Any reason string that fails conversion, including reasons this enum does not list,
            // becomes RecommendationType.Unknown instead of failing the whole entry.
            if (!EnumUtils<RecommendationType>.TryConvert(str, out RecommendationType type, true))
                return RecommendationType.Unknown;
            return type;
        }

        private static RecommendationAttributesData ParseRecommendationReasonAttributes(IDictionary<string, object> json)
        {
            return new RecommendationAttributesData
            {
                UsersCount = json.GetInt("online_count"),
                FriendsCount = json.GetInt("friends_count"),
                Challenge = ParseRecommendationReasonChallenge(json.GetJsonObject("challenge"))
            };
        }

        private static RecommendationChallengeAttributeData ParseRecommendationReasonChallenge(
            IDictionary<string, object> json)
        {
            return new RecommendationChallengeAttributeData
            {
                ChallengeId = json.GetInt("id"),
                ChallengeName = json.GetString("title"),
                ChallengeDetailUrl = json.GetString("url"),
                ChallengeLogoUrl = json.GetString("logo")
            };
        }
        
        private static RouteInfoData ParseInfo(IDictionary<string, object> json)
        {
            return new RouteInfoData
            {
                Id = json.GetInt("id"),
                LastRefreshed = DateTimeUtils.Now,
                Name = json.GetString("name"),
                CountryCode = json.GetString("countrycode"),
                VideoScreen = json.GetString("videoscreen"),
                Profile = json.GetString("profile"),
                Version = json.GetInt("version"),
                Rating = json.GetInt("rating"),
                RatingCount = json.GetInt("ratingcount"),
                Length = json.GetDouble("length"),
                Upclimb = json.GetInt("upclimb"),
                MaxSlope = json.GetDouble("maxslope"),
                AvgSlope = json.GetDouble("avgslope"),
                ARFileUrl = json.GetString("arfileurl"),
                IsFavourite = json.GetBool("favourite"),
                Videos = JsonConvertor.ParseList((IEnumerable<object>)json.GetJsonArray("videoset"), ParseVideo),
                SuitableForCycling = json.GetBool("suitableforcycling"),
                SuitableForRunning = json.GetBool("suitableforrunning"),
                IsMultiLap = json.GetBool("multilap"),
                Categories = JsonConvertor.ParseList<object, int>(json.GetJsonArray("categories"), JsonConvertor.ParseInt)
            };
        }
        
        private static RouteVideoData ParseVideo(IDictionary<string, object> json)
        {
            RouteVideoData videoData = new RouteVideoData
            {
                IsOFlow = json.GetBool("isoflow"),
                Quality = json.GetInt("quality"),
                Url = json.GetString("url"),
                Size = json.GetLong("size")
            };
            // A video is rejected when quality or size is zero or negative or the URL is empty;
            // for example quality 720 with size 0 is logged and dropped. The "AR " prefix in the
            // log marks a video with IsOFlow set.
            if (videoData.Quality <= 0 || videoData.Size <= 0 || string.IsNullOrEmpty(videoData.Url))
            {
                log.Error($"Wrong route video: {(videoData.IsOFlow ? "AR " : "")}{videoData.Quality} {videoData.Url} {videoData.Size}");
                return null;
            }
            return videoData;
        }
        
        public static RouteDetailData ParseDetail(IDictionary<string, object> json)
        {
            // A null payload gives a null detail, which callers treat as no data.
            if (json == null)
                return null;

            return new RouteDetailData
            {
                RouteInfo = ParseInfo(json),
                Id = json.GetInt("id"),
                Record = TimeSpan.FromMilliseconds(json.GetLong("record")),
                UserRecord = TimeSpan.FromMilliseconds(json.GetLong("userrecord")),
                Geometry = JsonConvertor.ParseList(json.GetJsonArray("geometry"), ParseGeometryPoint),
                VideoPoints = JsonConvertor.ParseList(json.GetJsonArray("videopoints"), ParseVideoPoint),
                Splits = JsonConvertor.ParseList(json.GetJsonArray("pois"), ParseSplit)
            };
        }
        
        internal static RouteGeometryPointData ParseGeometryPoint(IDictionary<string, object> json)
        {
            return new RouteGeometryPointData
            {
                Latitude = json.GetDouble("latitude"),
                Longitude = json.GetDouble("longitude"),
                Distance = json.GetDouble("distance"),
                Altitude = json.GetDouble("altitude")
            };
        }
        
        private static RouteVideoPointData ParseVideoPoint(IDictionary<string, object> json)
        {
            return new RouteVideoPointData
            {
                Distance = json.GetDouble("distance"),
                VideoTime = json.GetDouble("videotime")
            };
        }

        private static RouteDetailSplitData ParseSplit(IDictionary<string, object> json)
        {
            var isSplit = json.GetBool("issplit");
            if (!isSplit)
                return null;
            
            return new RouteDetailSplitData
            {
                Distance = json.GetDouble("distance"),
                Name = json.GetString("name")
            };
        }
        
        public static IReadOnlyList<RouteSplitResultData> ParseSplitResults(IEnumerable<object> json)
        {
            return JsonConvertor.ParseList(json, ParseSplitResult);
        }
        
        private static RouteSplitResultData ParseSplitResult(IDictionary<string, object> json)
        {
            // A missing or non-list "results" value yields null here, and that null is what
            // ParseList receives.
            var splitResult = json.GetValueOrDefault("results") as IList<object>;
            return new RouteSplitResultData
            {
                Distance = json.GetDouble("distance"),
                UserResults = JsonConvertor.ParseList(splitResult, ParseUserResult)
            };
        }
        
        private static UserSplitResultData ParseUserResult(IDictionary<string, object> json)
        {
            // The API gives one username, so it fills both the short and the long name.
            var name = json.GetString("username");
            
            return new UserSplitResultData
            {
                UserId = json.GetInt("userid"),
                Position = json.GetInt("position"),
                Time = TimeSpan.FromMilliseconds(json.GetInt("time")),
                UserAvatarUrl = json.GetString("avatar"),
                NameShort = name,
                NameLong = name
            };
        }
    }
}
