/*
 * Converts API JSON into ChallengeData: the list parser applies ParseChallenge to each object,
 * which reads each field by lowercase key and uses a fallback when the key is missing.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Challenge
{
    internal static class ChallengeDataFactory
    {
        public static List<ChallengeData> ParseChallenges(IList<object> jsonArray)
        {
            return JsonConvertor.ParseList(jsonArray, ParseChallenge);
        }

        /// <summary>
        /// Missing ints become 0, bools false and dates default(DateTime), which is
        /// DateTime.MinValue; the "logo" key fills LogoUrl and dates are read as UTC.
        /// </summary>
        public static ChallengeData ParseChallenge(IDictionary<string, object> json) =>
            new ChallengeData {
                Id = JsonConvertor.GetInt(json, "id", 0),
                IsCompleted = JsonConvertor.GetBool(json, "iscompleted", false), 
                IsSigned = JsonConvertor.GetBool(json, "issigned", false),
                DateFrom = JsonConvertor.GetDateTimeUtc(json, "datefrom", default(DateTime)),
                DateTo = JsonConvertor.GetDateTimeUtc(json, "dateto", default(DateTime)),
                Title = JsonConvertor.GetString(json, "title"),
                LogoUrl = JsonConvertor.GetString(json, "logo"),
                Descshort = JsonConvertor.GetString(json, "descshort"),
                Status = ParseStatus(JsonConvertor.GetString(json, "status")),
                RacersCount = JsonConvertor.GetInt(json, "racerscount", 0)
            };

        /// <summary>
        /// Matching is exact and case-sensitive; null and unknown strings match no case and fall
        /// through to Planned, so "Finished" with a capital letter also becomes Planned.
        /// </summary>
        private static ChallengeStatus ParseStatus(string strStatus)
        {
            switch (strStatus)
            {
                case "planned":
                    return ChallengeStatus.Planned;
                case "actual":
                    return ChallengeStatus.Actual;
                case "finished":
                    return ChallengeStatus.Finished;
            }
            return ChallengeStatus.Planned;
        }
    }
}
