/*
 * Runs the heart rate service on top of a generic BLE service base. Once characteristics are
 * discovered, it subscribes to heart rate measurement notifications and reads the body sensor
 * location once. Each notification is parsed and, on success, raised as a characteristic change
 * and recorded as a heart rate value, while the location read only updates a property and raises a
 * change. CheckState passes only after the measurement characteristic was found and its
 * subscription confirmed, and the service is marked failed when that characteristic is missing. No
 * commands are mapped, and Release unregisters the measurement read callback.
 */
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;

namespace Sydenor.Backend.Device.Ble.HeartRate
{
    public class HeartRateService : BleService
    {
        #region Read characteristics

        /// <summary>
        /// Body Sensor Location characteristic store the location of the sensor on the body.
        /// 
        /// This value need to be read only once immediately after connection.
        /// </summary>
        public BodySensorLocation? BodySensorLocation { get; private set; }

        #endregion

        #region Subscribed characteristics

        /// <summary>
        /// Heart Rate Measurement characteristic store the current HR value.
        /// 
        /// This characteristic is subscribed to notifications.
        /// </summary>
        private BleCharacteristicInfo heartRateCharacteristic;

        #endregion

        #region Characteristic subscription state flags

        /// <summary>
        /// Set by the subscription callback and not cleared here, and CheckState requires it
        /// together with the discovered characteristic.
        /// </summary>
        private bool hrmSubscribed;

        #endregion


        #region Constructor & destructor

        /// <summary>
        /// Passes null as the second base argument and FixType.None, so no characteristic fixes are
        /// requested for this service.
        /// </summary>
        internal HeartRateService(BleServiceInfo service, IBleHwInterface hwInterface, ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated) 
            : base(service, null, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated, FixType.None)
        {
        }


        public override void Release()
        {
            // Before destroying the service we should unregister all characteristic read callbacks.
            if (heartRateCharacteristic != null)
            {
                UnregisterCharacteristicReadEvent(heartRateCharacteristic);
            }
        }

        #endregion


        #region Ble service

        protected override void CharacteristicsDiscovered(BleResponse<System.Collections.Generic.List<BleCharacteristicInfo>> response)
        {
            foreach (var c in response.Data)
            {
                // If several characteristics match, the field keeps the last one, but each of them
                // is subscribed as required.
                if (c.MatchGuid(BleApi.Characteristics.HrMeasurement))
                {
                    heartRateCharacteristic = c;
                    SubscribeCharacteristic(
                        c,
                        HrmCharacteristicSubscribed,
                        HrmCharacteristicRead,
                        required: true
                    );
                }

                if (c.MatchGuid(BleApi.Characteristics.BodySensorLocation))
                {
                    ReadCharacteristic(c, BodySensorLocationCharacteristicRead);
                }
            }

            // Without a measurement characteristic the service is marked failed, while a missing
            // sensor location is tolerated.
            if (heartRateCharacteristic == null)
            {
                State = ServiceState.Failed;
            }
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(Commands.CommandType type)
        {
            // There is no command for heart rate service.
            return null;
        }


        protected override bool CheckState()
        {
            return heartRateCharacteristic != null && hrmSubscribed;
        }

        #endregion

        #region Characteristic subscribe and notify responses

        /// <summary>
        /// Called after Heart Rate subscription is complete.
        /// </summary>
        private void HrmCharacteristicSubscribed(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse response)
        {
            hrmSubscribed = true;

            // Capabilities are added only after the subscription is confirmed, and the state is
            // then rechecked because CheckState can now pass.
            CheckAndAddCapabilities(SydenorAttribute.HeartRate, UI.Device.DeviceSourceType.HeartRate, false);

            CheckAndSetState();
        }

        private void BodySensorLocationCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // Parsing runs inside CheckCharacteristicResponse, and any code other than Success
            // stops here and leaves the previous location unchanged.
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new BodySensorLocationValue(bleResponse.Data), 
                    out BodySensorLocationValue extractedValue) != Commands.CommandResponseCode.Success)
            {
                return;
            }

            BodySensorLocation = extractedValue.SensorLocation;
            InvokeCharacteristicChanged(extractedValue);
        }

        /// <summary>
        /// Called when we receive a new HR value.
        /// </summary>
        private void HrmCharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            if (CheckCharacteristicResponse(characteristic, response, (info, bleResponse) => new HeartRateMeasurementValue(bleResponse.Data), 
                    out HeartRateMeasurementValue extractedValue) != Commands.CommandResponseCode.Success)
            {
                return;
            }

            // The change is raised before the value is recorded, and both use the same parsed
            // measurement.
            InvokeCharacteristicChanged(extractedValue);
            RecordValue(SydenorAttribute.HeartRate, extractedValue.BeatsPerMinute);
        }
        #endregion
    }
}
