/*
 * Base for corrections applied to raw characteristic response data. Fix does nothing when the
 * response has no data or the characteristic does not match CharacteristicId, and otherwise hands
 * off to the subclass's DoFix. WarnOncePerUserOrDebug lets subclasses log that a fix was applied,
 * using the Debug switch to widen logging.
 */
using System;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.Characteristic
{
	public abstract class BaseCharacteristicFix
	{
		/// <summary>
		/// Debug logging needs both the logger's debug level and the BLE service debug flag in the
		/// app config.
		/// </summary>
		private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleService;
		
		public Guid CharacteristicId { get; }

		private static readonly NLogger log = SydenorLogger.GetLogger();

		protected BaseCharacteristicFix(Guid characteristicId)
		{
			this.CharacteristicId = characteristicId;
		}

		public void Fix(FixType fixToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
		{
			if (response.Data == null)
			{
				return;
			}
			if (!characteristic.MatchGuid(this.CharacteristicId))
			{
				return;
			}
			this.DoFix(fixToApply, characteristic, response);
		}

		protected abstract void DoFix(FixType fixToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response);

		protected static void WarnOncePerUserOrDebug(BleCharacteristicInfo characteristic, string nameOfFix)
		{
			// The message is built by a lambda, so it is only formatted when the logger actually
			// writes it.
			log.WarnOncePerUserOrDebug(null, Debug, () => DeviceLogFormatter.Format(characteristic, nameOfFix), nameOfFix, characteristic);
		}
	}
}
