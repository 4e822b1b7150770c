/*
 * Reads the device information characteristics a peripheral exposes and publishes each one as a
 * parsed value. When discovery completes, every listed characteristic that is present is recorded
 * and read, with CharacteristicRead as the callback. That callback parses PnP ID data into a
 * structured value and every other characteristic as UTF-8 text. ProcessCharacteristicResponse
 * then raises a change event only for successful reads, and the service offers no commands.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Ble.Service;
using Sydenor.Backend.Device.Commands;

#endregion

namespace Sydenor.Backend.Device.Ble.DeviceInformation
{
    public class DeviceInformationService : BleService
    {
        /// <summary>
        /// Ids of listed characteristics seen during discovery; their count alone decides
        /// readiness.
        /// </summary>
        private readonly List<Guid> foundCharacteristics;

        private readonly Guid[] characteristicsToRead = {
            BleApi.Characteristics.ManufactureNameString,
            BleApi.Characteristics.FirmwareRevision,
            BleApi.Characteristics.HardwareRevision,
            BleApi.Characteristics.SoftwareRevision,
            BleApi.Characteristics.ModelNumber,
            BleApi.Characteristics.SerialNumber,
            BleApi.Characteristics.PnPId
        };

        internal DeviceInformationService(BleServiceInfo service, IBleHwInterface hwInterface,
            ServiceStateChanged serviceStateChanged, ServiceCapabilitiesUpdated serviceCapabilitiesUpdated)
            : base(service, null, hwInterface, serviceStateChanged, serviceCapabilitiesUpdated,
                FixType.None)
        {
            foundCharacteristics = new List<Guid>();
        }

        protected override void CharacteristicsDiscovered(BleResponse<List<BleCharacteristicInfo>> response)
        {
            response.Data.ForEach(characteristic =>
            {
                if (characteristicsToRead.Any(characteristic.MatchGuid))
                {
                    AddAndReadCharacteristic(characteristic);
                }
            });
            // Readiness depends only on which characteristics matched, not on read results: at
            // least one match gives Ready, none gives Failed.
            State = CheckState() ? ServiceState.Ready : ServiceState.Failed;
        }

        protected override BleCharacteristicInfo GetCharacteristicForCommandType(CommandType type)
        {
            // Null for every command type, so no command is routed to a characteristic of this
            // service.
            return null;
        }

        protected override bool CheckState()
        {
            return foundCharacteristics.Count > 0;
        }

        private void AddAndReadCharacteristic(BleCharacteristicInfo characteristic)
        {
            foundCharacteristics.Add(characteristic.Id);
            ReadCharacteristic(characteristic, CharacteristicRead);
        }

        private void CharacteristicRead(IBleHwInterface hwInterface, BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response)
        {
            // PnP ID is binary and parsed field by field; the remaining listed characteristics are
            // treated as text.
            if (characteristic.MatchGuid(BleApi.Characteristics.PnPId))
            {
                ProcessCharacteristicResponse(characteristic, response,
                    (info, bleResponse) => new PnPIdCharacteristicValue(bleResponse.Data));
                return;
            }

            ProcessCharacteristicResponse(characteristic, response,
                (info, bleResponse) => new UTF8StringValue(characteristic.Id, bleResponse.Data));
        }

        private void ProcessCharacteristicResponse<TResponseValue>(BleCharacteristicInfo characteristic,
            BleResponse<byte[]> response,
            Func<BleCharacteristicInfo,BleResponse<byte[]>, TResponseValue> valueCreator)
            where TResponseValue : BaseCharacteristicValue
        {
            CommandResponseCode code =
                CheckCharacteristicResponse(characteristic, response, valueCreator, out TResponseValue value);

            // A response with a non-success code is dropped without raising a change event.
            if (code != CommandResponseCode.Success)
            {
                return;
            }

            InvokeCharacteristicChanged(value);
        }
    }
}
