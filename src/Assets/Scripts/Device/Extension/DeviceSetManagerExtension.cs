/*
 * Extension methods on DeviceSetManager that read current samples from the active device set and
 * map source types to devices. UpdateCrashReports writes the names of connected devices into the
 * logging manager's user metadata, filling the keys that match the active sport profile. Each read
 * handles a missing DeviceSet by returning null or NaN instead of throwing.
 */
using System;
using System.Linq;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Extensions
{
	public static class DeviceSetManagerExtension
	{
		/// <summary>
		/// Metadata keys written by UpdateCrashReports; on each call the keys for the inactive
		/// sport are set to null.
		/// </summary>
		const string METADATA_KEY_SPORT = "sport-profile";
		const string METADATA_KEY_HEART = "heart";
		const string METADATA_KEY_CYCLING_CADENCE = "cycling-cadence";
		const string METADATA_KEY_CYCLING_POWER = "cycling-power";
		const string METADATA_KEY_CYCLING_TRAINER = "cycling-trainer";
		const string METADATA_KEY_RUNNING_CADENCE = "running-cadence";
		const string METADATA_KEY_RUNNING_SPEED = "running-speed";

		/// <summary>
		/// Contains validation. If sample is not valid - returns Double.NaN
		/// For use to fill DTO structures where absence of data is accepted
		/// </summary>
		public static double GetSampleValueWithValidation(
			this DeviceSetManager manager,
			SydenorAttribute attribute,
			out bool support)
		{
			// With no DeviceSet the sample is null, so support becomes false and NaN is returned.
			var sample = manager.DeviceSet?.CurrentValue(attribute);
			// support reports only that a sample exists: a sample that is present but fails
			// TrainingSampleValidator gives support true together with NaN.
			support = sample != null;
			return support && sample != null && TrainingSampleValidator.IsValid(sample) ?
				sample.Value :
				Double.NaN;
		}
		
		/// <summary>
		/// Returns the raw sample without validation, or null when there is no DeviceSet.
		/// </summary>
		public static Training.Sample.TrainingSample GetSample(this DeviceSetManager manager, 
			SydenorAttribute attribute)
		{
			return manager.DeviceSet?.CurrentValue(attribute);
		}
		
		/// <summary>
		/// Joins device names with commas, for example "A,B"; a null source, or one with no
		/// devices, gives "NO".
		/// </summary>
		static string GetDevicesString(ISourceDevice? devices)
		{
			var items = devices?.SourceDevices?.ToArray();
			if (items == null || items.Length == 0)
				return "NO";
			
			return string.Join(",", items.Select(device => device.Name));
		}

		/// <summary>
		/// This method required to save in crash reports to know what was connected
		/// to user during crash/error
		/// Otherwise it is no info what happenned
		/// </summary>
		public static void UpdateCrashReports(this DeviceSetManager manager)
		{
			// The sport and heart-rate keys are written for every profile. The switch then fills
			// only the keys of the active sport and sets the others to null, so values left from
			// an earlier profile are overwritten.
			var logger = manager.LoggingManager;
			logger.SetUserMetadata(METADATA_KEY_SPORT, manager.ActiveSportProfile.ToString());
			logger.SetUserMetadata(METADATA_KEY_HEART, GetDevicesString(manager.DeviceSet?.GetSource(DeviceSourceType.HeartRate)));

			switch (manager.ActiveSportProfile)
			{
				case SportProfile.Cycling:
					logger.SetUserMetadata(METADATA_KEY_CYCLING_CADENCE, GetDevicesString(manager.DeviceSet?.GetSource(DeviceSourceType.CyclingCadence)));
					// Power and trainer come from BikeDeviceSet rather than DeviceSet; a null
					// BikeDeviceSet or ResistanceController yields "NO".
					logger.SetUserMetadata(METADATA_KEY_CYCLING_POWER, GetDevicesString(manager.BikeDeviceSet?.PowerSource));
					logger.SetUserMetadata(METADATA_KEY_CYCLING_TRAINER, GetDevicesString(manager.BikeDeviceSet?.ResistanceController?.Device));
					logger.SetUserMetadata(METADATA_KEY_RUNNING_CADENCE, null);
					logger.SetUserMetadata(METADATA_KEY_RUNNING_SPEED, null);
					break;
				case SportProfile.Running:
					logger.SetUserMetadata(METADATA_KEY_CYCLING_CADENCE, null);
					logger.SetUserMetadata(METADATA_KEY_CYCLING_POWER, null);
					logger.SetUserMetadata(METADATA_KEY_CYCLING_TRAINER, null);
					logger.SetUserMetadata(METADATA_KEY_RUNNING_CADENCE, GetDevicesString(manager.DeviceSet?.GetSource(DeviceSourceType.RunningCadence)));
					logger.SetUserMetadata(METADATA_KEY_RUNNING_SPEED, GetDevicesString(manager.DeviceSet?.GetSource(DeviceSourceType.RunningSpeed)));
					break;
				// Any other profile sets all five sport-specific keys to null.
				default:
					logger.SetUserMetadata(METADATA_KEY_CYCLING_CADENCE, null);
					logger.SetUserMetadata(METADATA_KEY_CYCLING_POWER, null);
					logger.SetUserMetadata(METADATA_KEY_CYCLING_TRAINER, null);
					logger.SetUserMetadata(METADATA_KEY_RUNNING_CADENCE, null);
					logger.SetUserMetadata(METADATA_KEY_RUNNING_SPEED, null);
					break;
			}
		}

		/// <summary>
		/// Seven source types are looked up in DeviceSet, giving null when there is no DeviceSet.
		/// RunningPower and RunningControllable always give null, and any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static AbstractDevice GetDevice(this DeviceSetManager manager, DeviceSourceType type)
		{
			switch (type)
			{
				case DeviceSourceType.CyclingPower:
				case DeviceSourceType.CyclingSpeedToPower:
				case DeviceSourceType.HeartRate:
				case DeviceSourceType.CyclingCadence:
				case DeviceSourceType.CyclingControllable:
				case DeviceSourceType.RunningSpeed:
				case DeviceSourceType.RunningCadence:
					return manager.DeviceSet?.GetSource(type);

				case DeviceSourceType.RunningPower:
				case DeviceSourceType.RunningControllable:
					return null;

				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}
	}
}
