/*
 * Turns a BLE advertisement into a DeviceInfo by matching its advertised service UUIDs against the
 * service groups in ScanPriorities. Each matched group adds a measurement attribute and a
 * source-type flag. The builder then combines these with the peripheral. A name-based check also
 * marks certain cycling power trainers as controllable. An advertisement with no service list
 * yields no attributes and DeviceSourceType.None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.Scan;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble {
	public static class BleDeviceInfoHelper {
		private static readonly NLogger log = SydenorLogger.GetLogger();
		private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugBleAdapter;

		/// <exception cref="BlePeripheralInfoParseException">When cannot parse data</exception>
		public static DeviceInfo CreateFromAdvInfo(BleAdvertisementInfo advInfo) {
			var (attributes, sourceTypes) = ExtractAttributesAndSources(advInfo);
			var info = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.BLE, advInfo.Peripheral)
					.AddAttributes(attributes)
					.AddSourceTypes(sourceTypes)
					.Build();

			if (debug) {
				log.Debug($"DeviceInfo CreateFromAdvInfo {advInfo.Peripheral}, {advInfo}, " +
						$"controllable: {info.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable)}, " +
						string.Join(",", attributes)
				);
			}

			return info;
		}

		private static (IReadOnlyList<SydenorAttribute>, DeviceSourceType) ExtractAttributesAndSources(BleAdvertisementInfo advInfo) {
			var attributes = new List<SydenorAttribute>();
			var sourceTypes = DeviceSourceType.None;
			// A null advertisement or a missing service list is not an error; it produces an empty
			// list and None.
			if (advInfo?.Services == null) {
				return (attributes, sourceTypes);
			}

			// Attributes can repeat across groups: a device advertising both bike and run power
			// services gets Power twice.
			if (advInfo.Services.Intersect(ScanPriorities.HearRateServices).Any()) {
				attributes.Add(SydenorAttribute.HeartRate);
				sourceTypes |= DeviceSourceType.HeartRate;
			}

			if (advInfo.Services.Intersect(ScanPriorities.BikePowerServices).Any()) {
				attributes.Add(SydenorAttribute.Power);
				sourceTypes |= DeviceSourceType.CyclingPower;
			}

			if (advInfo.Services.Intersect(ScanPriorities.BikeCadenceServices).Any()) {
				attributes.Add(SydenorAttribute.Cadence);
				sourceTypes |= DeviceSourceType.CyclingCadence;
			}

			if (advInfo.Services.Intersect(ScanPriorities.BikeSpeedServices).Any()) {
				attributes.Add(SydenorAttribute.Speed);
				// The order of checks matters here because power is tested first. For example,
				// speed plus power gives only CyclingPower, while speed alone gives
				// CyclingSpeedToPower.
				if (!sourceTypes.HasFlag(DeviceSourceType.CyclingPower)) {
					sourceTypes |= DeviceSourceType.CyclingSpeedToPower;
				}
			}

			// Controllability comes either from a controllable service or from the name check in
			// IsKickr.
			if (advInfo.Services.Intersect(ScanPriorities.BikeControllableService).Any() || IsKickr(advInfo)) {
				sourceTypes |= DeviceSourceType.CyclingControllable;
			}

			if (advInfo.Services.Intersect(ScanPriorities.RunPowerServices).Any()) {
				attributes.Add(SydenorAttribute.Power);
				sourceTypes |= DeviceSourceType.RunningPower;
			}

			if (advInfo.Services.Intersect(ScanPriorities.RunCadenceServices).Any()) {
				attributes.Add(SydenorAttribute.Cadence);
				sourceTypes |= DeviceSourceType.RunningCadence;
			}

			if (advInfo.Services.Intersect(ScanPriorities.RunSpeedServices).Any()) {
				attributes.Add(SydenorAttribute.Speed);
				sourceTypes |= DeviceSourceType.RunningSpeed;
			}

			if (advInfo.Services.Intersect(ScanPriorities.RunControllableService).Any()) {
				sourceTypes |= DeviceSourceType.RunningControllable;
			}

			return (attributes, sourceTypes);
		}

		private static bool IsKickr(BleAdvertisementInfo advInfo) {
			// This is a case-insensitive substring match on the name, combined with the cycling
			// power service; both null checks make it return false instead of throwing.
			return advInfo.Peripheral.Name != null && advInfo.Services != null &&
				   advInfo.Peripheral.Name.ToLower().Contains("kickr") &&
				   advInfo.Services.Contains(BleApi.Services.CyclingPower);
		}
	}
}
