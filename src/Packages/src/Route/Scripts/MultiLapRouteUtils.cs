/*
 * Turns a one-lap route into a route of lapCount laps. It checks the input, deep-copies the route
 * info and scales its length and climb, keeping the per-lap values. It then repeats the geometry
 * and the splits with distance offsets, adding a lap-finish split between laps. GetCurrentLap and
 * GetLapDistance do the reverse: they map a total distance back to a zero-based lap and a distance
 * within that lap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using fastJSON;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;

namespace Sydenor.Backend.Route
{
    public static class MultiLapRouteUtils
    {
        public static RouteDetailData CreateMultiLapRouteDetail(RouteDetailData route, int lapCount)
        {
            if (route == null)
            {
                throw new ArgumentNullException(nameof(route));
            }

            if (!RouteDetailData.CheckRouteConsistency(route))
            {
                throw new ArgumentException("Wrong route data.", nameof(route));
            }

            // Read the per-lap values before the copy is scaled, so that SetLapLength and
            // SetLapUpclimb keep the one-lap figures.
            double lapLength = route.RouteInfo.Length;
            double lapUpclimb = route.RouteInfo.Upclimb;

            RouteDetailData multiLapRoute = new RouteDetailData();
            multiLapRoute.Id = route.Id;
            // RouteInfo and VideoPoints go through JSON.DeepCopy, so scaling Length and Upclimb
            // here leaves the source route's info unchanged. Record and UserRecord are assigned
            // directly.
            multiLapRoute.RouteInfo = JSON.DeepCopy(route.RouteInfo);
            multiLapRoute.RouteInfo.Length = lapCount * route.RouteInfo.Length;
            multiLapRoute.RouteInfo.Upclimb = lapCount * route.RouteInfo.Upclimb;
            multiLapRoute.RouteInfo.SetLapLength(lapLength);
            multiLapRoute.RouteInfo.SetLapUpclimb(lapUpclimb);
            multiLapRoute.Geometry = CreateMultiLapRouteGeometry(route.Geometry, lapCount);
            multiLapRoute.VideoPoints = JSON.DeepCopy(route.VideoPoints);
            // Splits are offset by the info's Length, but the geometry is offset by its own last
            // point's Distance.
            multiLapRoute.Splits = CreateMultiLapRouteSplits(route.Splits, lapCount, lapLength);
            multiLapRoute.Record = route.Record;
            multiLapRoute.UserRecord = route.UserRecord;
            return multiLapRoute;
        }

        public static Int32 GetCurrentLap(double distance, double lapLength)
        {
            // A distance that lands exactly on a lap end counts as the earlier lap. With lapLength
            // 1000, a distance of 2500 gives ceil(2.5)-1 = 2, 2000 gives ceil(2)-1 = 1, and 0
            // gives -1, which is clamped to 0.
            Int32 currentLap = (Int32) Math.Ceiling(distance / lapLength) - 1;
            return currentLap < 0 ? 0 : currentLap;
        }

        public static double GetLapDistance(this double distance, double lapLength)
        {
            Int32 currentLap = GetCurrentLap(distance, lapLength);
            // With lapLength 1000, 2500 gives 500. 2000 gives 1000, a full lap rather than 0,
            // because of how GetCurrentLap handles lap ends.
            return distance - (currentLap * lapLength);
        }

        private static List<RouteGeometryPointData> CreateMultiLapRouteGeometry(List<RouteGeometryPointData> geometry, int lapCount)
        {
            if (geometry == null)
            {
                throw new ArgumentNullException(nameof(geometry));
            }

            if (geometry.Count < 2)
            {
                throw new ArgumentException("Route must contains at least two geometry points.", nameof(geometry));
            }

            // The last point's cumulative distance is the lap length used for the offsets.
            double lapLength = geometry.Last().Distance;

            List<RouteGeometryPointData> outputGeometry = new List<RouteGeometryPointData>();
            for (Int32 lap = 0; lap < lapCount; lap++)
            {
                for (Int32 i = 0; i < geometry.Count; i++)
                {
                    // skip last geometry point of each lap except the last one
                    if (i == geometry.Count - 1 && lap < lapCount - 1)
                    {
                        continue;
                    }

                    RouteGeometryPointData point = geometry[i];
                    RouteGeometryPointData lapPoint = new RouteGeometryPointData
                    {
                        Latitude = point.Latitude,
                        Longitude = point.Longitude,
                        Altitude = point.Altitude,
                        Distance = point.Distance + (lap * lapLength)
                    };
                    outputGeometry.Add(lapPoint);
                }
            }

            return outputGeometry;
        }

        private static List<RouteDetailSplitData> CreateMultiLapRouteSplits(List<RouteDetailSplitData> splits, int lapCount, double lapLength)
        {
            List<RouteDetailSplitData> multiLapSplits = new List<RouteDetailSplitData>();
            // A null split list is treated as empty, so only lap-finish splits are produced.
            splits = splits ?? new List<RouteDetailSplitData>();

            for (int i = 0; i < lapCount; i++)
            {
                foreach (RouteDetailSplitData split in splits)
                {
                    RouteDetailSplitData multiLapSplit = new RouteDetailSplitData
                    {
                        Name = split.Name,
                        Distance = split.Distance + (i * lapLength)
                    };

                    multiLapSplits.Add(multiLapSplit);
                }

                // add lap finish to each lap except the last one (last one has its own lap finish)
                if (i < lapCount - 1)
                {
                    RouteDetailSplitData lapFinishSplit = new RouteDetailSplitData
                    {
                        Name = I18n.Route.Get("LapFinish") + $" {i + 1}",
                        Distance = (i + 1) * lapLength
                    };
                    // The index passed is zero-based (i), while the visible name uses i + 1.
                    lapFinishSplit.SetLapFinish(true, i);

                    multiLapSplits.Add(lapFinishSplit);
                }
            }

            return multiLapSplits;
        }
    }
}
