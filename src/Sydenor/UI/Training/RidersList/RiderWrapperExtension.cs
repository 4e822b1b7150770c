/*
 * Builds rows of the riders list from two sources: a rider live on the route, or a stored split
 * result for a rider known only by a finish. A row without a valid finish time gets
 * double.MinValue. Rows built from results get NaN power and speed, since they have no live
 * values.
 */
using Sydenor.Backend;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Riders;
using UnityEngine;

namespace Sydenor.UI.Training.RidersList
{
    public static class RiderWrapperExtension
    {
        /// <summary>
        /// Row of the riders list for a rider on the route.
        /// </summary>
        public static RiderWrapper ConvertToWrapperClass(this IRouteRider rider)
        {
            // A finish time counts only when the rider is at the finish and the time isn't the
            // invalid marker. A rider who has arrived but has no valid time therefore still gets
            // double.MinValue.
            bool finished = rider.IsAtFinish && rider.FinishTime != RouteFinishTime.InvalidFinishTime;
            return new RiderWrapper
            {
                RiderId = rider.Id,
                UserId = rider.UserId,
                AvatarUrl = rider.AvatarUrl,
                UserColor = rider.UserColor,
                CountryCode = rider.CountryCode,
                TeamName = rider.Team,
                NameShort = rider.NameShort,
                NameLong = rider.NameLong,
                Power = rider.GetCurrentValue(SydenorAttribute.Power),
                Speed = rider.Speed,
                FTP = rider.Ftp,
                Weight = rider.Weight,
                RouteDistance = rider.RouteDistance,
                FinishTime = finished ? rider.FinishTime : double.MinValue,
                Gender = rider.Gender,
            };
        }

        /// <summary>
        /// Row of the riders list for a rider known only by a finish result: at the end of the route.
        /// </summary>
        public static RiderWrapper ConvertToWrapperClass(this UserSplitResultData result, double routeLength)
        {
            // RiderId, FTP and Weight are left unset here. UserColor is white because the result
            // has no colour. RouteDistance is the full route length, which puts the rider at the
            // end. FinishTime is the result time in seconds: 1 h 2 min gives 3720.
            return new RiderWrapper
            {
                UserId = result.UserId,
                AvatarUrl = result.UserAvatarUrl,
                UserColor = Color.white,
                CountryCode = result.CountryCode,
                TeamName = result.TeamName,
                NameShort = result.NameShort,
                NameLong = result.NameLong,
                Power = double.NaN,
                Speed = double.NaN,
                RouteDistance = routeLength,
                FinishTime = result.Time.TotalSeconds,
                Gender = result.Gender,
            };
        }
    }
}
