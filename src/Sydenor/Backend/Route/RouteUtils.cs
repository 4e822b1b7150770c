/*
 * Static helpers over route geometry, videos, splits and sport flags. Altitude and slope lookups
 * both find their position with IndexOfPointForDistance, which binary-searches geometry points by
 * Distance, so every geometry list passed in must be sorted ascending by Distance. The video,
 * split, trajectory and sport helpers are independent of each other.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Info;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using AiUnity.NLog.Core;

namespace Sydenor.Backend.Route
{
  public static class RouteUtils
  {
    #region data.
    private static readonly NLogger log = SydenorLogger.GetLogger();
    #endregion

    #region Geometry
    /// <summary>
    /// Shared search probe; IndexOfPointForDistance overwrites its Distance on every call before
    /// searching.
    /// </summary>
    private static RouteGeometryPointData routeGeometryPoint = new RouteGeometryPointData();

    public static readonly GeometryDistanceComparator DistanceComparator = new GeometryDistanceComparator();
    public class GeometryDistanceComparator : IComparer<RouteGeometryPointData>
    {
      public int Compare(RouteGeometryPointData x, RouteGeometryPointData y)
      {
        return x.Distance.CompareTo(y.Distance);
      }
    }

    static private bool Debug => log.IsDebugEnabled;

    /// <summary>
    /// Interpolates between the points around the distance: points at 0, 100, 200 with altitudes 5,
    /// 10, 20 and distance 150 give index 2, h 0.5, altitude 15. Distances outside the list clamp
    /// to the end altitudes, and the list must not be empty.
    /// </summary>
    public static double GetAltitude(List<RouteGeometryPointData> geometry, double distance)
    {
      int index = IndexOfPointForDistance(geometry, distance);

      // calculate altitude.
      if (index == 0)
      {
        return geometry[0].Altitude;
      }
      if (index == geometry.Count)
      {
        return geometry[geometry.Count - 1].Altitude;
      }

      var h = VTMath.InverseLerp(geometry[index-1].Distance, geometry[index].Distance, distance);
      return VTMath.Lerp(geometry[index-1].Altitude, geometry[index].Altitude, h);
    }

    /// <summary>
    /// Uses the segment ending at the found index, so an exact hit on a point takes the segment
    /// before it. At or before the first point it uses the first segment, which needs two points;
    /// past the last point it returns 0.
    /// </summary>
    public static double GetSlope(List<RouteGeometryPointData> geometry, double distance)
    {
      // calculate slope.
      var index = IndexOfPointForDistance(geometry, distance);
      if (index == 0)
      {
        return GetSlopeAtSegment(geometry, 0);
      } 
      if (index == geometry.Count)
      {
        return 0;
      }

      return GetSlopeAtSegment(geometry, index - 1);
    }

    /// <summary>
    /// Rise over run to the next point, e.g. altitude 10 to 20 over 200 units gives 0.05; a
    /// zero-length segment returns 0 instead of dividing by zero.
    /// </summary>
    public static double GetSlopeAtSegment(IReadOnlyList<RouteGeometryPointData> geometry, int index)
    {
      var a = geometry[index];
      var b = geometry[index + 1];
      var distance = b.Distance - a.Distance;

      if (System.Math.Abs(distance) < double.Epsilon)
      {
        return 0;
      }

      return (b.Altitude - a.Altitude)/distance;
    }

    public static double MinAltitude(List<RouteGeometryPointData> geometry)
    {
      // An empty list yields NaN rather than the seed value.
      if (geometry.Count == 0)
      {
        return double.NaN;
      }
      var min = double.MaxValue;
      {
        foreach (var point in geometry)
        {
          if (point.Altitude < min)
          {
            min = point.Altitude;
          }
        }         
      }
      return min;
    }

    public static double MaxAltitude(List<RouteGeometryPointData> geometry)
    {
      if (geometry.Count == 0)
      {
        return double.NaN;
      }
      var max = double.MinValue;
      {
        foreach (var point in geometry)
        {
          if (point.Altitude > max)
          {
            max = point.Altitude;
          }
        }         
      }
      return max;
    }
    
    /// <summary>
    /// An exact hit returns its own index. A miss returns the complement of BinarySearch's result,
    /// which is the index of the first farther point, or Count past the end. With duplicate
    /// distances any matching index may be returned.
    /// </summary>
    public static int IndexOfPointForDistance(List<RouteGeometryPointData> geometry, double distance)
    {
      routeGeometryPoint.Distance = distance;
      var index = geometry.BinarySearch(routeGeometryPoint, DistanceComparator);

      if (index < 0)
      {
        return ~index;
      }

      return index;
    }
    #endregion

    #region Trajectory    
    public static Trajectory TrajectoryForRoute(RouteDetailData route)
    {
      var trajectory = new Trajectory();
      var points     = new List<PeldaRia.GeoMaths.GeoPoint>();
      var distances = new List<double>();

      foreach (var point in route.Geometry)
      {
        points.Add(new PeldaRia.GeoMaths.GeoPoint(point.Latitude, point.Longitude, point.Altitude));
        distances.Add(point.Distance);
      }
      trajectory.Load(points, distances);
      return trajectory;
    }
    
    #endregion
    
    #region Video
    /// <summary>
    /// Keeps only optical-flow videos if any exist, otherwise only the others, then takes the
    /// highest quality not above the request. Failing that, every candidate exceeds the request, so
    /// the lowest is the closest. Example: 480, 720, 1080 with 900 gives 720, and with 360 gives
    /// 480.
    /// </summary>
    public static RouteVideoData GetVideoForQuality(IEnumerable<RouteVideoData> videos, int quality)
    {
      if (videos == null)
      {
        return null;
      }

      // check if there it any oflow in routes.
      var isOFlow = videos.Any(v => v.IsOFlow);
      
      // filter oflow routes.
      videos = videos.Where(v => v.IsOFlow == isOFlow);

      // find greater quality <= client requested.
      var res = videos.Where(v => v.Quality <= quality)
        .OrderByDescending(q => q.Quality)
        .FirstOrDefault();

      if (res != null)
      {
        return res;
      }

      // Not found greater quality <=. Just find first less quality.
      res = videos.OrderBy(q => q.Quality)
        .FirstOrDefault();

      return res;
    }

    public static RouteVideoData GetVideoForQuality(RouteInfoData route, int quality)
    {
      return GetVideoForQuality(route.Videos, quality);
    }
    #endregion

    #region Splits
    /// <summary>
    /// Works on a copy of the route's splits, appends a finish split at the route length, removes
    /// duplicates by the split type's own equality and sorts the result by distance. On multi-lap
    /// routes the finish split gets the count of existing lap finishes.
    /// </summary>
    public static List<RouteDetailSplitData> InitSplitsFromRoute(RouteDetailData routeDetail)
    {
      List<RouteDetailSplitData> splits = routeDetail.Splits == null ? new List<RouteDetailSplitData>() : routeDetail.Splits.ToList();
      var finishSplit = new RouteDetailSplitData
      {
        Distance = routeDetail.RouteInfo.Length,
        Name = I18n.Route.Get("Finish"),
      };
      if (routeDetail.RouteInfo.IsMultiLap)
      {
        int lapCount = splits.Count(s => s.IsLapFinish);
        finishSplit.SetLapFinish(true, lapCount);
      }
      splits.Add(finishSplit);
      int duplicatesCount = splits.Count;
      splits = splits.Distinct()
        .ToList();
      if (duplicatesCount > splits.Count)
      {
        log.OncePerApp(I18n.Route.Get("DuplicateSplit"), routeDetail.Id)
          ?.Warn(I18n.Route.Get("DuplicateSplitsExistInRoute") + $": {routeDetail.Id} - {routeDetail.RouteInfo.Name}");
      }

      return splits.OrderBy(s => s.Distance)
        .ToList();
    }
    #endregion

    #region Supported Sports
    /// <summary>
    /// Cycling sets bit 1 and running sets bit 2, so both give 3 and neither gives 0.
    /// </summary>
    public static SportFlags GetSupportedSportsForRoute(RouteInfoData info)
    {
      // Route can be 0 - for 2 sports. Later we can add other sports (like swimming, so on sport usually equal 2^n.
      // To icrease count of supported sport enum value have to be 2^4=16, 2^5=32 so on.
      return (SportFlags)((0 | (info.SuitableForCycling ? 1 : 0)) | (info.SuitableForRunning ? 2 : 0));
    }
    #endregion
    
  }
}
