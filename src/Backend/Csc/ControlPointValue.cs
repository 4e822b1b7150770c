/*
 * Parses a control point reply into its request op code, response value and optional parameter
 * bytes. It throws ArgumentException when the data is shorter than three bytes or does not start
 * with the response op code. The response value then maps to a device command result, and the
 * parameter bytes are read as sensor locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

#region Usings



#endregion

namespace Sydenor.Backend.Device.Ble.Csc
{
    public class ControlPointValue : BaseCharacteristicValue
    {
        public ControlPointOpCodes RequestOpCode { get; }
        public ControlPointResponseValue ResponseValue { get; }
        public byte[] ResponseParameter { get; }

        public ControlPointValue(byte[] data) : base(BleApi.Characteristics.ScControlPoint, data)
        {
            // Three bytes is the minimum reply: response op code, request op code and response
            // value.
            if (data == null || data.Length < 3)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.",
                    nameof(data));
            }

            var opCode = (ControlPointOpCodes) BitConvertHelper.ToUInt8(data, 0);
            if (opCode == ControlPointOpCodes.ResponseCode)
            {
                RequestOpCode = (ControlPointOpCodes) BitConvertHelper.ToUInt8(data, 1);
                ResponseValue = (ControlPointResponseValue) BitConvertHelper.ToUInt8(data, 2);
                // Only a sensor location reply keeps extra bytes: a 5-byte reply gives a 2-byte
                // ResponseParameter, and every other reply leaves it null.
                if (RequestOpCode == ControlPointOpCodes.RequestSupportedSensorLocations && data.Length > 3)
                {
                    ResponseParameter = new byte[data.Length - 3];
                    Array.Copy(data, 3, ResponseParameter, 0, ResponseParameter.Length);
                }
            }
            else
            {
                throw new ArgumentException(
                    $"Invalid ScControlPoint op code received: {opCode}, should be {ControlPointOpCodes.ResponseCode}\n" +
                    data.ToHexString() +
                    ".",
                    nameof(data));
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            // Response values other than the four listed map to UnexpectedResult.
            switch (ResponseValue)
            {
                case ControlPointResponseValue.Success:
                    return CommandResponseCode.Success;
                case ControlPointResponseValue.NotSupported:
                    return CommandResponseCode.NotSupported;
                case ControlPointResponseValue.InvalidParameter:
                    return CommandResponseCode.InvalidParameter;
                case ControlPointResponseValue.OperationFailed:
                    return CommandResponseCode.OperationFailed;
                default:
                    return CommandResponseCode.UnexpectedResult;
            }
        }

        public IEnumerable<SensorLocation> SupportedSensorLocation
        {
            get
            {
                // Null means the reply answered another request. An empty list means a location
                // reply with no parameter bytes. Otherwise each parameter byte is cast to one
                // SensorLocation.
                if (RequestOpCode != ControlPointOpCodes.RequestSupportedSensorLocations)
                {
                    return null;
                }

                return ResponseParameter?.Select(b => (SensorLocation) b) ?? new List<SensorLocation>();
            }
        }
    }
}
