/*
 * Handles a cycling speed and cadence BLE service. On discovery it reads the feature and sensor
 * location characteristics and subscribes to measurement notifications. CheckState becomes true
 * only when the feature read has succeeded and the subscription callback has run. The feature read
 * adds Speed and Cadence capabilities. Each measurement is split into a wheel part and a crank
 * part. Each part is differenced against the previous snapshot kept on the instance and recorded:
 * speed is revolutions per second times the wheel circumference from settings, and cadence is
 * revolutions per second times 60.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.Csc
{
	public class CscService : BleService
	{
        private static bool Debug => (log.IsDebugEnabled && AppConfig.DebugBleCscService);
        /// <summary>
        /// Wheel event times count in 1/1024 s ticks and are passed to WheelFrequency as the tick
        /// rate.
        /// </summary>
        private const uint WheelRevolutionTimeResolution = 1024;
        /// <summary>
        /// Stays null until a sensor location read succeeds. A failed read leaves it null and does
        /// not change State.
        /// </summary>
        public SensorLocation? SensorLocation;

        /// <summary>
        /// Both flags are set by their callbacks and must both be true for CheckState to pass.
        /// </summary>
        private bool cscFeatureCharacteristicRead     = false;
        private bool cscMeasurementCharacteristicSubscribed = false;

        private static readonly NLogger log = SydenorLogger.GetLogger();
        
		/// <summary>
		/// Previous snapshot: null before the first measurement, so the first sample gives NaN and
		/// records nothing.
		/// </summary>
		private WheelRevolution? lastWheelRevolution;

		private CrankRevolution? lastCrankRevolution;


		internal CscService(BleServiceInfo service, IDeviceEnvironment settings, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated) : base(service, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
		{
            //NOTHING
		}

		protected override bool CheckState()
		{
			return cscFeatureCharacteristicRead && cscMeasurementCharacteristicSubscribed;
		}

		protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
		{
			response.Data.ForEach(delegate(BleCharacteristicInfo characteristic)
			{
				if (characteristic.MatchGuid(BleApi.Characteristics.CscFeature))
				{
					this.ReadCharacteristic(characteristic, CscFeatureCharacteristicRead);
				}
				else if (characteristic.MatchGuid(BleApi.Characteristics.CscMeasurement))
				{
					// Measurement notifications arrive in CscMeasurementCharacteristicRead. Once
					// the subscription completes, CscMeasurementCharacteristicSubscribed runs.
					base.SubscribeCharacteristic(characteristic, this.CscMeasurementCharacteristicSubscribed, this.CscMeasurementCharacteristicRead, true);
				}
				else if (characteristic.MatchGuid(BleApi.Characteristics.SensorLocation))
				{
					this.ReadCharacteristic(characteristic, this.SensorLocationCharacteristicRead);
				}
			});
		}

		/// <summary>
		/// No commands are supported, so every command type maps to no characteristic.
		/// </summary>
		protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
		{
			return null;
		}

		private void CscMeasurementCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
		{
			// The response is not examined; the flag is set whenever this callback runs.
			this.cscMeasurementCharacteristicSubscribed = true;
			base.CheckAndSetState();
		}

		private void CscFeatureCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
		{
			FeatureValue featureValue;
			if (CheckCharacteristicResponse<FeatureValue>(characteristic, response, (BleCharacteristicInfo info, BleResponse<byte[]> bleResponse) => new FeatureValue(response.Data), out featureValue) != CommandResponseCode.Success)
			{
				// If the feature cannot be parsed, the whole service is marked Failed, unlike a
				// failed sensor location read.
				base.State = ServiceState.Failed;
				return;
			}
			if (featureValue.SupportsSpeed)
			{
				base.CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower, false);
			}
			if (featureValue.SupportsCadence)
			{
				base.CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence, false);
			}
			InvokeCharacteristicChanged(featureValue);
			this.cscFeatureCharacteristicRead = true;
			base.CheckAndSetState();
		}

		private void CscMeasurementCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
		{
			MeasurementValue measurementValue;
			// A measurement that fails to parse is dropped. The stored snapshots stay as they
			// were, so the next good sample is compared with the last good one.
			if (CheckCharacteristicResponse<MeasurementValue>(characteristic, response, (BleCharacteristicInfo info, BleResponse<byte[]> bleResponse) => new MeasurementValue(response.Data), out measurementValue) != CommandResponseCode.Success || measurementValue == null)
			{
				return;
			}
			this.HandleSpeed(characteristic, measurementValue);
			this.HandleCadence(characteristic, measurementValue);
			InvokeCharacteristicChanged(measurementValue);
		}

		private void HandleSpeed(BleCharacteristicInfo characteristic, MeasurementValue value)
		{
			if (!value.Flags.HasFlag(MeasurementFlags.WheelRevolution))
			{
				return;
			}
			CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.CyclingSpeedToPower, true);
			try
			{
				// Example: last snapshot count 100 at time 1024, new snapshot count 102 at time
				// 2048, giving 2 revolutions in 1 s, or 2.0. With a circumference of 2.1 the
				// recorded speed is 4.2.
				var num = BleMathHelper.WheelFrequency(this.lastWheelRevolution, value.WheelRevolution, CscService.WheelRevolutionTimeResolution);
				if (!double.IsNaN(num))
				{
					this.RecordValue(SydenorAttribute.Speed, num * this.settings.WheelCircumference);
				}
				// The new snapshot is stored even when the result was NaN. When ComputeValue
				// throws, this line is skipped and the older snapshot stays.
				this.lastWheelRevolution = value.WheelRevolution;
			}
			catch (ArgumentException e)
			{
				// The warning is logged once, keyed by "InvalidCscSpeedRevolution", unless debug
				// logging is on.
				log.WarnOnceOrDebug(e, CscService.Debug, () => DeviceLogFormatter.Format(characteristic, "Invalid values to count: Speed, " + string.Format("Last value: {0} ", this.lastWheelRevolution) + string.Format("New Value: {0}", value.WheelRevolution)), characteristic, "InvalidCscSpeedRevolution");
			}
		}

		private void HandleCadence(BleCharacteristicInfo characteristic, MeasurementValue value)
		{
			if (!value.Flags.HasFlag(MeasurementFlags.CrankRevolution))
			{
				return;
			}
			CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.CyclingCadence, true);
			try
			{
				var num = BleMathHelper.CrankFrequency(this.lastCrankRevolution, value.CrankRevolution);
				if (!double.IsNaN(num))
				{
					// Revolutions per second times 60 gives revolutions per minute; for example,
					// 1.5 becomes 90.
					this.RecordValue(SydenorAttribute.Cadence, num * 60.0);
				}
				// Same rule as for the wheel: stored after a NaN result, kept unchanged after an
				// exception.
				this.lastCrankRevolution = value.CrankRevolution;
			}
			catch (ArgumentException e)
			{
				log.WarnOnceOrDebug(e, CscService.Debug, () => DeviceLogFormatter.Format(characteristic, "Invalid values to count: Cadence, " + string.Format("Last value: {0} ", this.lastCrankRevolution) + string.Format("New Value: {0}", value.CrankRevolution)), characteristic, "InvalidCscCadenceRevolution");
			}
		}

		private void SensorLocationCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
		{
			SensorLocationValue sensorLocationValue;
			if (CheckCharacteristicResponse<SensorLocationValue>(characteristic, response, (BleCharacteristicInfo info, BleResponse<byte[]> bleResponse) => new SensorLocationValue(response.Data), out sensorLocationValue) != CommandResponseCode.Success)
			{
				return;
			}
			this.SensorLocation = new SensorLocation?(sensorLocationValue.SensorLocation);
			InvokeCharacteristicChanged(sensorLocationValue);
		}

	}
}
