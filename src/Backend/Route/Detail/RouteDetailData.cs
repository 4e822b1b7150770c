/*
 * Holds a route's detail: its info, the geometry points along the distance, the mapping from
 * distance to video time, split points, and record times. CheckRouteConsistency decides whether
 * this data is usable by comparing the route length with the last geometry and video points. The
 * split type compares and hashes by distance and name only. UserSplitResultData holds one rider's
 * result at a split, and UpdateRiderInfo fills in its display fields from a rider with a matching
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.Detail
{
    [Serializable]
    public class RouteDetailData : BaseData
    {
        public RouteInfoData RouteInfo;
        public List<RouteGeometryPointData> Geometry;
        public List<RouteVideoPointData> VideoPoints;
        
        public List<RouteDetailSplitData> Splits;
        public TimeSpan Record;
        public TimeSpan UserRecord;
        
        /// <summary>
        /// Returns false for null input, missing info, or fewer than 2 geometry points. The last
        /// geometry distance must equal the route length exactly. For example, with Length 5000 and
        /// a last geometry point at 5000, a route without video passes. A video route also needs at
        /// least 2 video points ending exactly at 5000 if it is AR, or at no more than 5000
        /// otherwise.
        /// </summary>
        public static bool CheckRouteConsistency(RouteDetailData routeDetail)
        {
            if (routeDetail?.RouteInfo == null)
            {
                return false;
            }

            if (routeDetail.Geometry == null || routeDetail.Geometry.Count < 2)
            {
                return false;
            }

            // This is an exact double comparison, so a tiny rounding difference between the two
            // values fails the check.
            bool endsMatch = routeDetail.RouteInfo.Length == routeDetail.Geometry.Last().Distance;
            if (!routeDetail.RouteInfo.HasVideo)
            {
                return endsMatch;
            }

            if (routeDetail.VideoPoints == null || routeDetail.VideoPoints.Count < 2)
            {
                return false;
            }

            if (routeDetail.RouteInfo.IsAr)
            {
                return endsMatch && routeDetail.VideoPoints.Last().Distance == routeDetail.RouteInfo.Length;
            }
            
            return endsMatch && routeDetail.VideoPoints.Last().Distance <= routeDetail.RouteInfo.Length;
        }
    }

    public class RouteDetailSplitData
    {
        private bool lapFinish;
        private int lapFinishIndex;

        public double Distance;
        public string Name;
        
        public bool IsLapFinish => lapFinish;
        /// <summary>
        /// Returns -1 whenever the split is not a lap finish, even if an index was stored with
        /// false.
        /// </summary>
        public int LapFinishIndex => IsLapFinish ? lapFinishIndex : -1;

        /// <summary>
        /// Both values are set together; the index has effect only while lapFinish is true.
        /// </summary>
        public void SetLapFinish(bool lapFinish, int lapFinishIndex)
        {
            this.lapFinish = lapFinish;
            this.lapFinishIndex = lapFinishIndex;
        }
        
        /// <summary>
        /// Compares only Distance and Name, ignoring the lap flags. The types must match exactly,
        /// so a subclass instance is never equal to this one.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !GetType().Equals(obj.GetType()))
            {
                return false;
            }

            RouteDetailSplitData other = (RouteDetailSplitData) obj;
            return Distance == other.Distance && string.Equals(Name, other.Name);
        }
        
        /// <summary>
        /// Uses the same fields as Equals, so equal splits hash alike. A null Name is skipped.
        /// Distance and Name must not change while the object is a key in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 23;
                
                hash = hash * 31 + Distance.GetHashCode();
                if (Name != null)
                {
                    hash = hash * 31 + Name.GetHashCode();
                }
                
                return hash;
            }
        }
    }

    public class RouteGeometryPointData
    {
        public double Latitude;
        public double Longitude;
        public double Distance;
        public double Altitude;
    }

    public class RouteSplitResultData
    {
        public double Distance;
        public List<UserSplitResultData> UserResults;
    }

    public class RouteVideoPointData
    {
        public double Distance;
        public double VideoTime;
    }
    
    public class UserSplitResultData
    {
        public int UserId;
        public int Position;
        public TimeSpan Time;
        
        public string UserAvatarUrl;
        public UserGender Gender;
        public string NameShort;
        public string NameLong;
        public string TeamName;
        public string CountryCode;
    }

    public static class UserSplitResultDataExtension
    {
        /// <summary>
        /// Copies display fields only when the rider's UserId matches; a null or different rider
        /// leaves the result untouched. It returns the same instance either way, so calls can be
        /// chained.
        /// </summary>
        public static UserSplitResultData UpdateRiderInfo(this UserSplitResultData thiz, IRider riderInfo)
        {
            if (riderInfo == null || thiz.UserId != riderInfo.UserId)
            {
                return thiz;
            }

            thiz.UserAvatarUrl = riderInfo.AvatarUrl;
            thiz.Gender = riderInfo.Gender;
            thiz.NameShort = riderInfo.NameShort;
            thiz.NameLong = riderInfo.NameLong;
            thiz.TeamName = riderInfo.Team;
            thiz.CountryCode = riderInfo.CountryCode;

            return thiz;
        }
    }
}
