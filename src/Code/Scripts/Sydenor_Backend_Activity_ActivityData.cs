/*
 * Assembles the payload for an activity upload. A fluent builder fills one ActivityDataNew from
 * user data, laps, time series and a device set. A static helper class turns each of those source
 * objects into its serializable counterpart. Callers create the builder, chain setters and take
 * the result from Build. Every setter changes the same instance, so setter calls made after Build
 * still change the object that Build returned. Each wire field gets a short name through
 * DataMember attributes, enum values are sent as strings via ConvertToString, and attributes are
 * sent as their integer values.
 */
namespace Sydenor.Backend.Activity
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using AiUnity.Common.Extensions;
	using Device;
	using DeviceSet;
	using Sydenor.UI.Device;
	using Training;
	using Training.Sample;
	using User;
	using User.Settings;

	/// <summary>
	///  Used for creating activities that can be sent to the Activity Service backend API.
	/// </summary>
	public class ActivityDataBuilder
	{
		/// <summary>
		/// The single instance that every setter mutates; Build hands out this reference itself.
		/// </summary>
		private readonly ActivityDataNew activity;
		
		public ActivityDataBuilder()
		{
			activity = new ActivityDataNew();
		}

		/// <summary>
		/// Wraps an existing object, so every setter then writes straight into the caller's
		/// instance.
		/// </summary>
		public ActivityDataBuilder(ActivityDataNew prebuilt)
		{
			activity = prebuilt;
		}

		public ActivityDataBuilder(DateTime startUtc, UserData user, double elapsedTime, double movingTime, double distance)
		{
			// HourOffset keeps only the whole-hour part of the local offset at startUtc, so a
			// +5:30 zone stores 5 and a -4:00 zone stores -4.
			activity = new ActivityDataNew
			{
				LocalId = Guid.NewGuid(),
				StartTimeUtc = startUtc,
				HourOffset = TimeZoneInfo.Local.GetUtcOffset(startUtc).Hours,
				User = ActivityDataBuilderUtils.FillActivityUserData(user),
				ElapsedTimeInSeconds = elapsedTime,
				MovingTimeInSeconds = movingTime,
				TraveledDistanceInMetres = distance,
			};
		}

		public ActivityDataNew Build()
		{
			return activity;
		}

		public ActivityDataBuilder SetSport(SportProfile sport)
		{
			activity.SportType = sport.ConvertToString();
			return this;
		}

		public ActivityDataBuilder SetTrainingType(ActivityTrainingType trainingType)
		{
			activity.TrainingType = trainingType.ConvertToString();
			return this;
		}

		public ActivityDataBuilder SetBikeType(BikeType bike)
		{
			activity.BikeType = bike.ConvertToString();
			return this;
		}

		/// <summary>
		/// A null or empty title is ignored, which leaves any title already set in place.
		/// </summary>
		public ActivityDataBuilder SetTitle(string title)
		{
			if (!title.IsNullOrEmpty())
			{
				activity.Title = title;
			}
			
			return this;
		}

		public ActivityDataBuilder SetRouteId(int id)
		{
			activity.RouteId = id;
			return this;
		}

		/// <summary>
		/// Applies both flags in one chained call by delegating to the two single setters.
		/// </summary>
		public ActivityDataBuilder SetProperties(bool indoor, bool draftingMode)
		{
			SetIndoor(indoor);
			SetDraftingMode(draftingMode);
			return this;
		}

		public ActivityDataBuilder SetIndoor(bool indoor)
		{
			activity.Indoor = indoor;
			return this;
		}

		public ActivityDataBuilder SetDraftingMode(bool draftingMode)
		{
			activity.Drafting = draftingMode;
			return this;
		}

		public ActivityDataBuilder SetRecord(bool record)
		{
			activity.Record = record;
			return this;
		}

		/// <summary>
		/// Negative values are ignored, so the field keeps its earlier value, which is 0 on a fresh
		/// object.
		/// </summary>
		public ActivityDataBuilder SetElevationGain(double metres)
		{
			if (metres >= 0.0)
			{
				activity.ElevationGainInMetres = metres;
			}
			
			return this;
		}

		/// <summary>
		/// Each key becomes its attribute's integer value as a string, so a member with value 3 is
		/// stored under "3", and each buffer's samples are copied into a new list. An empty
		/// dictionary leaves Timeseries as it was, null unless it was set before, and a null
		/// dictionary throws on Count.
		/// </summary>
		public ActivityDataBuilder SetTimeSeries(Dictionary<SydenorAttribute, ActivityValuesBuffer> dict)
		{
			if (dict.Count == 0)
			{
				return this;
			}
			
			activity.Timeseries = dict.ToDictionary(pair => ((int)pair.Key).ToString(), pair => pair.Value.Samples.ToList());
			return this;
		}
		
		/// <summary>
		/// An empty list leaves Laps unchanged. Otherwise every lap is converted in order by
		/// FillActivityLapData, and any earlier list is replaced.
		/// </summary>
		public ActivityDataBuilder SetLaps(List<Lap> laps)
		{
			if (laps.Count == 0)
			{
				return this;
			}
			
			activity.Laps = laps.Select(lap => ActivityDataBuilderUtils.FillActivityLapData(lap)).ToList();
			
			return this;
		}
		
		/// <summary>
		/// A null set, or one with no source devices, returns early and leaves SensorsData unset.
		/// Otherwise every source device is described in Sensors, and the per-role source lists
		/// hold device addresses.
		/// </summary>
		public ActivityDataBuilder SetSensors(BaseDeviceSet deviceSet)
		{
			if (deviceSet == null || !deviceSet.SourceDevices.Any())
			{
				return this;
			}
			
			List<SensorData> sensors = deviceSet.SourceDevices.Select(ActivityDataBuilderUtils.FillSensorData).ToList();
			var sources = new SourcesData();

			// Roles are filled only for bike and run sets, and any other set type gets a
			// SourcesData with every list null. A role whose source is null also stays null rather
			// than becoming an empty list.
			switch (deviceSet)
			{
				case BikeDeviceSet bikeDeviceSet:
					sources.Cadence    = bikeDeviceSet.CadenceSource?.SourceDevices.Select(x => x.Address).ToList();
					sources.Resistance = bikeDeviceSet.ResistanceController?.SourceDevices.Select(x => x.Address).ToList();
					sources.HeartRate  = bikeDeviceSet.HeartRateSource?.SourceDevices.Select(x => x.Address).ToList();
					sources.Power      = bikeDeviceSet.PowerSource?.SourceDevices.Select(x => x.Address).ToList();
					break;
				case RunDeviceSet runDeviceSet:
					sources.Cadence   = runDeviceSet.CadenceSource?.SourceDevices.Select(x => x.Address).ToList();
					sources.Speed     = runDeviceSet.SpeedSource?.SourceDevices.Select(x => x.Address).ToList();
					sources.HeartRate = runDeviceSet.HeartRateSource?.SourceDevices.Select(x => x.Address).ToList();
					break;
			}
			
			activity.SensorsData = new ActivitySensorsData
			{
				Sensors = sensors,
				Sources = sources,
			};
			
			return this;
		}
	}

	public static class ActivityDataBuilderUtils
	{
		/// <summary>
		/// The user id is turned into a string. The zone lists take the Value of each heart-rate
		/// and power zone in their stored order.
		/// </summary>
		public static ActivityUserData FillActivityUserData(UserData user)
		{
			return new ActivityUserData
			{
				UserId = user.Id.ToString(),
               Ftp    = user.Ftp,
               Weight = user.Weight,
               Zones  = new ZonesData
               {
               	HrZones  = user.HrZones.Select(zone => zone.Value).ToList(),
               	PwrZones = user.PowerZones.Select(zone => zone.Value).ToList()
               },
			};
		}

		/// <summary>
		/// Converts the lap's start and end values into a start plus a length. For example, a lap
		/// from 120 s to 300 s and from 1000 m to 2500 m gives an elapsed time of 180 s and a
		/// distance of 1500 m.
		/// </summary>
		public static ActivityLapDataNew FillActivityLapData(Lap lap)
		{
			return new ActivityLapDataNew
			{
				StartTimeInSeconds        = lap.StartTime,
				StartDistanceInMetres     = lap.StartDistance,
				ElapsedTimeInSeconds      = lap.EndTime   - lap.StartTime,
				TraveledDistanceInMetres  = lap.EndDistance - lap.StartDistance,
			};
		}
		
		/// <summary>
		/// A missing battery reading becomes -1. IsTrainer is true when the supported source types
		/// include the CyclingControllable flag, and attributes are sent as their integer values.
		/// </summary>
		public static SensorData FillSensorData(BaseDevice device)
		{
			return new SensorData
			{
				Id                 = device.DeviceInfo.Address,
				DeviceName         = device.Name,
				Attributes         = device.SupportedAttributes.Select(x => (int) x).ToArray(),
				Protocol           = device.DeviceInfo.Interface.ToString(),
				IsTrainer          = device.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable),
				Battery            = device.DeviceHwData.Battery ?? -1,
				Manufacturer       = device.DeviceInfo.Manufacturer,
				Model              = device.DeviceHwData.Model,
				Serial             = device.DeviceHwData.Serial,
				HwRevision         = device.DeviceHwData.HwRevision,
				SwRevision         = device.DeviceHwData.SwRevision,
				Location           = device.DeviceHwData.Location,
			};
		}
	}
	
	/// <summary>
	/// Top-level wire model; sport and training type start as cycling and route, and these defaults
	/// stay unless the builder's setters replace them.
	/// </summary>
	[Serializable]
	public class ActivityDataNew
	{
		[DataMember(Name = "localId")]    public Guid                                     LocalId;
		[DataMember(Name = "startUTC")]   public DateTime                                 StartTimeUtc;
		/// <summary>
		/// Whole hours only, as set by the builder's timed constructor.
		/// </summary>
		[DataMember(Name = "hourOffset")] public int                                      HourOffset;
		[DataMember(Name = "sport")]      public string                                   SportType     = SportProfile.Cycling.ConvertToString();
		[DataMember(Name = "bike")]       public string                                   BikeType;
		[DataMember(Name = "training")]   public string                                   TrainingType  = ActivityTrainingType.Route.ConvertToString();
		[DataMember(Name = "routeId")]    public int                                      RouteId;
		[DataMember(Name = "title")]      public string                                   Title;
		[DataMember(Name = "indoor")]     public bool                                     Indoor;
		[DataMember(Name = "drafting")]   public bool                                     Drafting;
		[DataMember(Name = "record")]     public bool                                     Record;
		[DataMember(Name = "user")]       public ActivityUserData                         User;
		[DataMember(Name = "elapsedTimeSec")] public double                               ElapsedTimeInSeconds;
		[DataMember(Name = "movingTimeSec")]  public double                               MovingTimeInSeconds;
		[DataMember(Name = "distM")]      public double                                   TraveledDistanceInMetres;
		[DataMember(Name = "elevM")]      public double                                   ElevationGainInMetres;
		/// <summary>
		/// Keyed by the attribute's integer value written as a string; stays null when no non-empty
		/// series was set.
		/// </summary>
		[DataMember(Name = "timeseries")] public Dictionary<string, List<double>>         Timeseries;
		[DataMember(Name = "laps")]       public List<ActivityLapDataNew>                 Laps;
		[DataMember(Name = "sensors")]    public ActivitySensorsData                      SensorsData;
	}
	
	/// <summary>
	/// Per-lap wire model: the start values are copied from the lap, and the elapsed time and
	/// distance are computed as end minus start.
	/// </summary>
	[Serializable]
	public class ActivityLapDataNew
	{
		[DataMember(Name = "startOffsetSec")]  public double StartTimeInSeconds;
		[DataMember(Name = "startOffsetM")]    public double StartDistanceInMetres;
		[DataMember(Name = "elapsedTimeSec")]  public double ElapsedTimeInSeconds;
		[DataMember(Name = "distanceM")]       public double TraveledDistanceInMetres;
	}
	
	[Serializable]
	public class ActivitySensorsData
	{
		[DataMember(Name = "sensorsList")] public List<SensorData>  Sensors;
		[DataMember(Name = "sources")]     public SourcesData       Sources;
	}
	
	[Serializable]
	public class ActivityUserData
	{
		[DataMember(Name = "id")]       public string           UserId;
		[DataMember(Name = "FTP")]      public double           Ftp;
		[DataMember(Name = "weightKg")] public double           Weight;
		[DataMember(Name = "zones")]    public ZonesData        Zones;
	}

	/// <summary>
	/// Per-device description; Battery is -1 when the device reported no battery value.
	/// </summary>
	public class SensorData
	{
		[DataMember(Name = "id")]           public string                Id;
		[DataMember(Name = "name")]         public string                DeviceName;
		[DataMember(Name = "attrs")]        public int[]                 Attributes;
		[DataMember(Name = "protocol")]     public string                Protocol;
		[DataMember(Name = "trainer")]      public bool                  IsTrainer;
		[DataMember(Name = "battery")]      public int                   Battery;
		[DataMember(Name = "manufacturer")] public string                Manufacturer;
		[DataMember(Name = "model")]        public string                Model;
		[DataMember(Name = "serial")]       public string                Serial;
		[DataMember(Name = "hwRev")]        public string                HwRevision;
		[DataMember(Name = "swRev")]        public string                SwRevision;
		[DataMember(Name = "location")]     public string                Location;
	}

	/// <summary>
	/// Each list holds the addresses of the devices feeding one role; a list is null when the role
	/// has no source or the set type does not fill it.
	/// </summary>
	public class SourcesData
	{
		[DataMember(Name = "cad")]  public List<string>  Cadence;
		[DataMember(Name = "spd")]  public List<string>  Speed;
		[DataMember(Name = "res")]  public List<string>  Resistance;
		[DataMember(Name = "hr")]   public List<string>  HeartRate;
		[DataMember(Name = "pwr")]  public List<string>  Power;
	}
	
	/// <summary>
	/// Zone values for heart rate and power, listed in the user's zone order.
	/// </summary>
	[Serializable]
	public class ZonesData
	{
		[DataMember(Name = "hr")]   public List<int>     HrZones;
		[DataMember(Name = "pwr")]  public List<int>     PwrZones;
	}
}
