/*
 * Holds one virtual partner's recorded ride on a route and builds such records from parsed JSON.
 * ParseRouteRecords hands each array element to ParseRecord through JsonConvertor.ParseList.
 * ParseRecord reads each field by its JSON key, using a default for missing values. It also
 * converts the mode string with RouteRecordModeExtension and derives power per kilogram.
 */
using System;
using System.Collections.Generic;
using fastJSON;
using JetBrains.Annotations;
using Sydenor.Backend.Api;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Route.VirtualPartner
{
  public class VirtualPartnerData
  {
    public int ActivityId;

    public string UserName;

    public string UserCareerLevelName;

    public string UserAvatarUrl;

    public int UserFtp;

    public TimeSpan Duration;

    public string DeviceName;

    public float AveragePowerPerKg;

    public float AverageSpeed;

    public RouteRecordMode RecordMode;

    
    public UserGender UserGender;

    /// <summary>
    /// Selected is not set by the parser and is excluded from serialization.
    /// </summary>
    [NonSerialized]
    public bool          Selected;
  }

  public static class VirtualPartnerDataFactory
  {
    public static IReadOnlyList<VirtualPartnerData> ParseRouteRecords([CanBeNull] IList<object> jsonArray)
    {
      return JsonConvertor.ParseList(jsonArray, ParseRecord);
    }

    private static VirtualPartnerData ParseRecord([NotNull] IDictionary<string, object> json)
    {
        // Duration is read as an integer count of milliseconds, so 90000 becomes 1 minute 30
        // seconds.
        var record = new VirtualPartnerData()
        {
          ActivityId = JsonConvertor.GetInt(json, "workoutid", 0),
          UserName = JsonConvertor.GetString(json, "username", null),
          UserGender = UserDataFactory.ParseGender(JsonConvertor.GetString(json, "usersex", null)),
          UserCareerLevelName = JsonConvertor.GetString(json, "careerlevel_name", null),
          UserAvatarUrl = JsonConvertor.GetString(json, "useravatar", null),
          UserFtp = JsonConvertor.GetInt(json, "userftp", default(int)),
          
          Duration = TimeSpan.FromMilliseconds(JsonConvertor.GetInt(json, "duration", 0)),
        
          DeviceName = JsonConvertor.GetString(json, "devicename", null),
          
          AverageSpeed = JsonConvertor.GetFloat(json, "speedavg", default(float)),
          
          RecordMode = RouteRecordModeExtension.ParseFromString(JsonConvertor.GetString(json, "mode", null)),
        };

        // Taking into account that display power/kg we need to calculate it client side
        var powerAvg = JsonConvertor.GetFloat(json, "poweravg", default(float));
        var userWeight = JsonConvertor.GetFloat(json, "userweight", default(float));
        // Example: an average power of 250 over a weight of 70 gives about 3.57; a missing or
        // non-positive weight gives 0 instead of dividing by zero.
        record.AveragePowerPerKg = userWeight <= 0 ? 0 : powerAvg / userWeight ;
            
      return record;
    }
  }
}
