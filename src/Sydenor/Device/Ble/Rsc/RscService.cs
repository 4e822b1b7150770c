/*
 * Connects to a foot pod's running speed and cadence service: after characteristic discovery it
 * subscribes to the measurement characteristic, declares speed and cadence capabilities once
 * subscribed, and for each received value records speed and cadence and notifies listeners. The
 * service counts as ready only after the subscription callback has run.
 */
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;
using Sydenor.UI.Device;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble.Rsc
{
    /// <summary>
    /// Running Speed and Cadence service: speed and cadence of a foot pod.
    /// </summary>
    public class RscService : BleService
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private bool measurementSubscribed;

        public RscService(BleServiceInfo serviceInfo, IDeviceEnvironment settings, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(serviceInfo, settings, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated)
        {
        }

        protected override bool CheckState()
        {
            return measurementSubscribed;
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            // Null for every command type: this service only delivers measurements and maps no
            // command to a characteristic.
            return null;
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            var measurement = response.Data.FirstOrDefault(c => c.MatchGuid(BleApi.Characteristics.RscMeasurement));
            // Without the measurement characteristic the service fails at once and nothing is
            // subscribed.
            if (measurement == null)
            {
                State = ServiceState.Failed;
                return;
            }

            SubscribeCharacteristic(measurement, MeasurementCharacteristicSubscribed, MeasurementCharacteristicRead);
        }

        private void MeasurementCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            // The response is not inspected; capabilities are declared first, then the flag is set
            // so that CheckAndSetState sees CheckState return true.
            CheckAndAddCapabilities(SydenorAttribute.Speed, DeviceSourceType.RunningSpeed);
            CheckAndAddCapabilities(SydenorAttribute.Cadence, DeviceSourceType.RunningCadence);

            measurementSubscribed = true;
            CheckAndSetState();
        }

        private void MeasurementCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // The raw bytes are parsed by MeasurementValue, which needs at least four bytes; any
            // result other than Success drops the sample.
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new MeasurementValue(bleResponse.Data), out var value) != CommandResponseCode.Success)
            {
                return;
            }

            // Speed is already in m/s (a raw 768 gives 3.0) and cadence in steps per minute; both
            // are recorded before listeners get the parsed value.
            RecordValue(SydenorAttribute.Speed, value.Speed);
            RecordValue(SydenorAttribute.Cadence, value.Cadence);

            InvokeCharacteristicChanged(value);
        }
    }
}
