/*
 * Holds one rider's split result in the form the results list displays. ConvertToWrapperClass
 * copies the fields of a UserSplitResultData into a new wrapper. The caller supplies the rider
 * colour and the followed-rider flag.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;
using System;
using UnityEngine;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public class ResultWrapper
    {
        public int Position { get; set; }
        public TimeSpan Time { get; set; }
        public string UserAvatarUrl { get; set; }
        public Color UserColor { get; set; }
        public bool IsFollowedRider { get; set; }
        public UserGender Gender { get; set; }
        public string TeamName { get; set; }
        public string NameShort { get; set; }
        public string NameLong { get; set; }
        public string CountryCode { get; set; }
    }

    public static class ResultsListExtensions
    {
        /// <summary>
        /// Each call returns a new wrapper, and the source result is left unchanged.
        /// </summary>
        public static ResultWrapper ConvertToWrapperClass(this UserSplitResultData result, Color userColor, bool isFollowedRider)
        {
            return new ResultWrapper()
            {
                Position = result.Position,
                Time = result.Time,
                NameShort = result.NameShort,
                NameLong = result.NameLong,
                UserAvatarUrl = result.UserAvatarUrl,
                UserColor = userColor,
                IsFollowedRider = isFollowedRider,
                Gender = result.Gender,
                TeamName = result.TeamName,
                CountryCode = result.CountryCode,
            };
        }
    }
}
