/*
 * Applies a data fix to a BLE characteristic response only when the response has data and the
 * characteristic matches the Guid given at construction; the subclass's DoFix does the actual
 * change. Subclasses can warn through WarnOncePerUserOrDebug, which passes the Debug flag and a
 * lazily built message.
 */
using System;
using AiUnity.NLog.Core;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Device.Logging;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Backend.Device.Ble.Characteristic
{
    /// <summary>
    /// Base class for indoor bike (and similar) data feature characteristic data fix implementations.
    /// </summary>
    public abstract class BaseCharacteristicFix
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Re-evaluated on each read, so it follows the current log level and config value.
        /// </summary>
        private static bool Debug =>
            log.IsDebugEnabled && AppConfig.DebugBleService;
        public Guid CharacteristicId { get; }

        protected BaseCharacteristicFix(Guid characteristicId)
        {
            CharacteristicId = characteristicId;
        }

        public void Fix(FixType fixToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // DoFix never receives a response with null Data.
            if (response.Data == null)
            {
                return;
            }

            // Each instance handles one characteristic, and responses for other characteristics
            // are left to other fixes.
            if (!characteristic.MatchGuid(CharacteristicId))
            {
                return;
            }


            DoFix(fixToApply, characteristic, response);
        }

        protected abstract void DoFix(FixType fixToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response);

        protected static void WarnOncePerUserOrDebug(BleCharacteristicInfo characteristic, string nameOfFix)
        {
            // The message is passed as a lambda, so the DeviceLogFormatter call is left to the
            // logger.
            log.WarnOncePerUserOrDebug(
                null,
                Debug,
                () => DeviceLogFormatter.Format(characteristic, nameOfFix),
                nameOfFix, characteristic);
        }
    }
}
