/*
 * Saves and loads a device-set settings object as JSON under a key that each subclass supplies,
 * and converts older stored JSON into the current layout. Load, Save and RemoveAll all work on the
 * key from GetBikeKey. TryUpdateTo_1_1_0 reads the raw string, rebuilds it with UpdateTo_1_1_0 and
 * saves the result over the old record. Any error during that conversion is logged and swallowed,
 * so the stored record stays as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AiUnity.NLog.Core;

using fastJSON;

using Sydenor.Backend.Api;
using Sydenor.Backend.Device;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Utils;
using Sydenor.UI.Device;
using Sydenor.UI.Device.TireSize;

using PeldaRia.Logging;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// Base PRO and Regular Save and Load DeviceSets Dao
    /// </summary>
    public abstract class BaseDeviceSetsDao : BaseDao, IDeviceSetsDao
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        #region Constructors

        protected BaseDeviceSetsDao(IStorageManager storage = null) : base(storage)
        {
        }

        #endregion Constructors

        /// <summary>
        /// Loads current user settings
        /// </summary>
        public DeviceSetData Load()
        {
            return storage.LoadJson<DeviceSetData>(GetBikeKey());
        }

        /// <summary>
        /// Saves current user settings (does not update 'changed' flag)
        /// </summary>
        public void Save(DeviceSetData deviceSets)
        {
            if (deviceSets == null) throw new ArgumentNullException(nameof(deviceSets));

            storage.SaveJson(GetBikeKey(), deviceSets, true);
        }

        /// <summary>
        /// Removes storage
        /// </summary>
        public override void RemoveAll()
        {
            storage.Delete(GetBikeKey());
        }
        #region Update To_1_1_0

        /// <summary>
        /// Update from < 1.1.0 version of BikeDeviceSetData, RunDeviceSetData and SimulatorPower,
        /// deletes outdated records and creates new for 1.1.0
        /// </summary>
        public void TryUpdateTo_1_1_0()
        {
            try
            {
                var jsonStr = storage.LoadString(GetBikeKey());
                // Nothing stored under the key means there is nothing to convert.
                if (jsonStr == null) return;

                var newSettings = UpdateTo_1_1_0(jsonStr);
                Save(newSettings);
            }
            catch (Exception ex)
            {
                log.Error(ex, $"Unable to update DeviceSetData for {GetBikeKey()}, {ex.Message}");
            }
        }

        public static DeviceSetData UpdateTo_1_1_0(string json)
        {
            if (json == null) throw new ArgumentNullException(nameof(json));

            // The cast assumes the top-level JSON is an object; an array or scalar throws and is
            // caught by TryUpdateTo_1_1_0.
            IDictionary<string, object> deviceSetJson = (IDictionary<string, object>)JSON.Parse(json);

            // SimulatorPower and SimulatorAdapterOn fall back to 150 and false when the stored
            // values are absent.
            var updatedDeviceSetData = new DeviceSetData
            {
                SimulatorPower = deviceSetJson.GetInt(nameof(DeviceSetData.SimulatorPower), 150),
                SimulatorAdapterOn = deviceSetJson.GetBool(nameof(DeviceSetData.SimulatorAdapterOn), false),

                BikeDeviceSet = UpdateBikeDeviceSetDataTo_1_1_0(deviceSetJson),

                RunDeviceSet = null, // No one running sensor sets before
            };

            return updatedDeviceSetData;
        }

        private static BikeDeviceSetData UpdateBikeDeviceSetDataTo_1_1_0(IDictionary<string, object> oldBikeData)
        {
            // Type markers are stripped before any conversion to typed objects below.
            oldBikeData.RemoveTypesFromJson();

            var subBikeData = oldBikeData.GetJsonObject(nameof(BikeDeviceSet));

            var newBikeData = subBikeData.ConvertJsonToObject<BikeDeviceSetData>(true);

            // Tire size is read from the top-level object, not from the bike sub-object.
            newBikeData.TireSize = oldBikeData.ConvertJsonToObject<TireSizeData>(nameof(TireSize), true);

            // The old single ResistanceControlDevice entry is wrapped into a one-device source
            // list.
            newBikeData.ResistanceControllerSource = new SourceDeviceData
            {
                Type = SourceDeviceType.ResistanceController,
                Devices = new List<DeviceInfoData>
                    {
                        subBikeData.ConvertJsonToObject<DeviceInfoData>("ResistanceControlDevice", true)
                    }
            };

            // Add new DeviceSourceType 'SupportedSourceTypes'
            newBikeData.Devices?.ForEach(AddSourceTypesByAttributes);
            // The ?. guards only the source itself; a source whose Devices list is null would
            // throw here.
            newBikeData.PowerSource?.Devices.ForEach(AddSourceTypesByAttributes);
            newBikeData.CadenceSource?.Devices.ForEach(AddSourceTypesByAttributes);
            newBikeData.HeartRateSource?.Devices.ForEach(AddSourceTypesByAttributes);
            newBikeData.ResistanceControllerSource?.Devices.ForEach(AddSourceTypesByAttributes);

            return newBikeData;
        }

        /// <summary>
        /// Derives slot flags from attributes and ORs them into the existing flags. For example,
        /// Speed and Cadence without Power gives CyclingCadence | CyclingSpeedToPower, while Speed
        /// with Power gives CyclingPower only.
        /// </summary>
        private static void AddSourceTypesByAttributes(DeviceInfoData data)
        {
            if (data == null) return;

            var attrs = data.SupportedAttributes.ToArray();
            if (attrs.Contains(SydenorAttribute.HeartRate))
                data.SupportedSourceTypes |= DeviceSourceType.HeartRate;

            if (attrs.Contains(SydenorAttribute.Cadence))
                data.SupportedSourceTypes |= DeviceSourceType.CyclingCadence;

            if (attrs.Contains(SydenorAttribute.Speed) && !attrs.Contains(SydenorAttribute.Power))
                data.SupportedSourceTypes |= DeviceSourceType.CyclingSpeedToPower;

            if (attrs.Contains(SydenorAttribute.Power))
                data.SupportedSourceTypes |= DeviceSourceType.CyclingPower;

            if (data.SupportResistanceControl)
                data.SupportedSourceTypes |= DeviceSourceType.CyclingControllable;
        }

        #endregion Update To_1_1_0

        protected abstract string GetBikeKey();
    }
}
