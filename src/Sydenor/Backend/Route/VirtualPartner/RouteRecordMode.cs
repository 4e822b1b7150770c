/*
 * Maps record mode strings, such as the "mode" field of partner records, to RouteRecordMode while
 * ignoring letter case, so "TimeTrial" gives TimeTrial.
 */
using System;
using JetBrains.Annotations;

namespace Sydenor.Backend.Route.VirtualPartner
{
  public static class RouteRecordModeExtension
  {
    public const string TimeTrialStringValue = "timetrial";
    public const string NormalTrialStringValue = "normal";

    public static RouteRecordMode ParseFromString(string value)
    {
      // Null, and any value other than the two constants, gives Unspecified.
      var s = value?.ToLower();
      switch (s)
      {
        case TimeTrialStringValue:
          return RouteRecordMode.TimeTrial;
        
        case NormalTrialStringValue:
          return RouteRecordMode.Normal;
      }

      return RouteRecordMode.Unspecified;
    }
  }
}
