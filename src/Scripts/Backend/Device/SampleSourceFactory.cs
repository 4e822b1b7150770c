/*
 * Builds sample sources from stored source-device data through a device adapter. Single-device
 * types become one device made from the first stored device info. Bike and run sets are assembled
 * by building each configured member through CreateSource and attaching it under a device source
 * type. Bad top-level data throws CreateSourceException, while member failures are logged and the
 * member is passed on as null or skipped.
 */
using fastJSON;
using Sydenor.Backend.DeviceSet;
using Sydenor.UI.Device;
using Sydenor.UI.Device.TireSize;
using System;
using System.Linq;

namespace Sydenor.Backend.Device
{
    public static class SampleSourceFactory
    {
        #region Private members

        private static readonly AiUnity.NLog.Core.NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();

        #endregion

        #region Public members

        public static ISampleSource CreateSource(SourceDeviceData deviceData, IDeviceAdapter deviceAdapter)
        {
            // Null data returns null, a null adapter throws, and a disposed adapter returns null
            // before the type is examined.
            if (deviceData == null)
                return null;

            if (deviceAdapter == null)
                throw new ArgumentNullException("deviceAdapter", "IDeviceAdapter must be valid in order to create device");

            if (deviceAdapter.IsDisposed)
                return null;

            switch (deviceData.Type)
            {
                case SourceDeviceType.SimpleDevice:
                case SourceDeviceType.ClassicTrainer:
                case SourceDeviceType.ResistanceController:
                    // Only the first device info is used; a null or empty list gives null, not an
                    // exception.
                    var infoData = deviceData.Devices?.FirstOrDefault();
                    return CreateDevice(deviceAdapter, infoData);
                case SourceDeviceType.BikeDeviceSet:
                    if (deviceData is BikeDeviceSetData bikeData)
                        return CreateBikeSet(deviceAdapter, bikeData);
                    // The break is taken when the declared type and the runtime class disagree,
                    // which falls through to the inconsistent-data exception below.
                    break;
                case SourceDeviceType.RunDeviceSet:
                    if (deviceData is RunDeviceSetData runData)
                        return CreateRunSet(deviceAdapter, runData);
                    break;
                case SourceDeviceType.DistributedSystem: // not implemented
                    throw new CreateSourceException($"Not implemented creating of: {SourceDeviceType.DistributedSystem}");
                default:
                    throw new CreateSourceException($"Unknown {nameof(SourceDeviceType)}: {deviceData.Type}");
            }

            throw new CreateSourceException($"Inconsistent {deviceData.Type} data");
        }

        #endregion

        #region Private members

        private static BaseDevice CreateDevice(IDeviceAdapter deviceAdapter, DeviceInfoData infoData)
        {
            // The stored info is rebuilt into a DeviceInfo, and the adapter then picks the
            // sub-adapter that creates it.
            return infoData != null ? deviceAdapter.CreateDevice(new DeviceInfo.DeviceInfoBuilder(infoData).Build()) : null;
        }

        private static ISampleSource CreateBikeSet(IDeviceAdapter deviceAdapter, BikeDeviceSetData bikeData)
        {
            var bikeSet = new BikeDeviceSet
            {
                ClassicTrainer = bikeData.ClassicTrainer,
                TireSize = TireSize.From(bikeData.TireSize),
                BikeType = bikeData.BikeType
            };

            // The power and resistance sources get type-dependent handling; heart rate and cadence
            // map straight to their source types.
            TrySetBikePowerSource(deviceAdapter, bikeSet, bikeData.PowerSource);
            TrySetBikeControllableSource(deviceAdapter, bikeSet, bikeData.ResistanceControllerSource);
            TrySetSource(deviceAdapter, DeviceSourceType.HeartRate, bikeSet, bikeData.HeartRateSource);
            TrySetSource(deviceAdapter, DeviceSourceType.CyclingCadence, bikeSet, bikeData.CadenceSource);

            return bikeSet;
        }

        private static ISampleSource CreateRunSet(IDeviceAdapter deviceAdapter, RunDeviceSetData runData)
        {
            var runSet = new RunDeviceSet();

            TrySetSource(deviceAdapter, DeviceSourceType.RunningSpeed, runSet, runData.SpeedSource);
            TrySetSource(deviceAdapter, DeviceSourceType.HeartRate, runSet, runData.HeartRateSource);
            TrySetSource(deviceAdapter, DeviceSourceType.RunningCadence, runSet, runData.CadenceSource);

            return runSet;
        }

        /// <summary>
        /// Calls back into CreateSource for a member's own data. Bad data and argument errors,
        /// including null-argument errors, are logged with the serialized data and become null.
        /// </summary>
        private static BaseDevice TryCreateDevice(SourceDeviceData deviceData, IDeviceAdapter deviceAdapter)
        {
            try
            {
                return (BaseDevice)CreateSource(deviceData, deviceAdapter);
            }
            catch (CreateSourceException e)
            {
                log.Warn("Unable to create source device: " + e.Message + ", data:\n" + JSON.ToJSON(deviceData));
                return null;
            }
            catch (ArgumentException e)
            {
                log.Warn(e, "Unable to create source device: " + e.Message + ", data:\n" + JSON.ToJSON(deviceData));
                return null;
            }
        }

        private static void TrySetSource(IDeviceAdapter deviceAdapter,
                    DeviceSourceType deviceSourceType,
                    BaseDeviceSet bikeSet,
                    SourceDeviceData sourceData)
        {
            // An absent member is skipped entirely, so SetSource is never called for it.
            if (sourceData == null)
                return;

            try
            {
                // The device may be null if creation failed; an ArgumentException from SetSource
                // is logged instead of failing the whole set.
                bikeSet.SetSource(deviceSourceType, TryCreateDevice(sourceData, deviceAdapter));
            }
            catch (ArgumentException e)
            {
                log.Error(e, "Error setting deviceSourceType: " + e.Message + "\n" + JSON.ToJSON(sourceData));
            }
        }

        private static void TrySetBikePowerSource(IDeviceAdapter deviceAdapter,
            BaseDeviceSet bikeSet, SourceDeviceData sourceData)
        {
            if (sourceData == null)
                return;

            // A classic trainer supplies speed, so it is registered under CyclingSpeedToPower; any
            // other type counts as a direct power source.
            var sourceDeviceType = sourceData.Type == SourceDeviceType.ClassicTrainer
                ? DeviceSourceType.CyclingSpeedToPower
                : DeviceSourceType.CyclingPower;

            TrySetSource(deviceAdapter, sourceDeviceType, bikeSet, sourceData);
        }

        private static void TrySetBikeControllableSource(IDeviceAdapter deviceAdapter,
            BaseDeviceSet bikeSet, SourceDeviceData sourceData)
        {
            if (sourceData == null)
                return;

            // Only ResistanceController data is accepted for this slot; any other type is logged
            // and the slot is left unset.
            if (sourceData.Type == SourceDeviceType.ResistanceController)
            {
                TrySetSource(deviceAdapter, DeviceSourceType.CyclingControllable, bikeSet, sourceData);
                return;
            }

            log.Warn($"Inconsistent ResistanceControllerSource data: " + JSON.ToJSON(sourceData));
        }
        #endregion
    }
}
