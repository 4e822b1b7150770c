/*
 * Parses a response notification from the cycling power control point into the request op code it
 * answers, a result value and any trailing parameter bytes. It also exposes typed views of those
 * parameters. The constructor accepts only frames whose first byte is the response op code.
 * ToDeviceCommandResponseCode then maps the result onto the shared command codes, and CrankLength
 * or SupportedSensorLocation decode the parameter bytes only when the frame answers the matching
 * request.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

#endregion

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    public class ControlPointValue : BaseCharacteristicValue
    {
        public ControlPointOpCodes RequestOpCode { get; }
        public ControlPointResponseValue ResponseValue { get; }
        public byte[] ResponseParameter { get; }

        public ControlPointValue(byte[] data) : base(BleApi.Characteristics.CyclingPowerControlPoint, data)
        {
            // Three bytes is the minimum frame: response op code, echoed request op code and
            // result. Null or shorter input is rejected.
            if (data == null || data.Length < 3)
            {
                throw new System.ArgumentException(
                    $"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }

            ControlPointOpCodes opCode = (ControlPointOpCodes) BitConvertHelper.ToUInt8(data, 0);
            switch (opCode)
            {
                case ControlPointOpCodes.ResponseCode:
                    RequestOpCode = (ControlPointOpCodes) BitConvertHelper.ToUInt8(data, 1);
                    ResponseValue = (ControlPointResponseValue) BitConvertHelper.ToUInt8(data, 2);

                    // Bytes after the third are copied as the parameter, so a five-byte frame
                    // yields a two-byte ResponseParameter. With exactly three bytes
                    // ResponseParameter stays null.
                    if (data.Length > 3)
                    {
                        ResponseParameter = new byte[data.Length - 3];
                        System.Array.Copy(data, 3, ResponseParameter, 0, ResponseParameter.Length);
                    }

                    break;
                // Any other leading op code is not a response to a request and is rejected with
                // the raw bytes in the message.
                default:
                    throw new System.ArgumentException($"Invalid CyclingPowerControlPointResponseValue op code received: {opCode}, " +
                                                $"should be {Csc.ControlPointOpCodes.ResponseCode}\n{data.ToHexString()}.", nameof(data));
            }
        }
        
        public override Commands.CommandResponseCode ToDeviceCommandResponseCode()
        {
            switch (ResponseValue)
            {
                case ControlPointResponseValue.Success:
                    return Commands.CommandResponseCode.Success;
                
                case ControlPointResponseValue.NotSupported:
                    return Commands.CommandResponseCode.NotSupported;
                
                case ControlPointResponseValue.InvalidParameter:
                    return Commands.CommandResponseCode.InvalidParameter;
                
                case ControlPointResponseValue.OperationFailed:
                    return Commands.CommandResponseCode.OperationFailed;
                
                // Result values outside the four known ones become UnexpectedResult.
                default:
                    return Commands.CommandResponseCode.UnexpectedResult;
            }
        }

        public CrankLengthParams CrankLength
        {
            get
            {
                // Returns null unless this frame answers a crank length request, so callers can
                // probe any response without checking the op code first.
                if (RequestOpCode != ControlPointOpCodes.RequestCrankLength)
                {
                    return null;
                }

                // Decodes the parameter bytes as a crank length; the 2 is the size handed to the
                // BaseParams check.
                return new CrankLengthParams(ResponseParameter, 2);
            }
        }

        public System.Collections.Generic.IEnumerable<SensorLocation> SupportedSensorLocation
        {
            get
            {
                if (RequestOpCode != ControlPointOpCodes.RequestSupportedSensorLocations)
                {
                    return null;
                }

                // Each parameter byte is read as one location. A matching response with no
                // parameter bytes yields an empty list rather than null.
                return ResponseParameter?.Select(b => (SensorLocation)b) ?? new List<SensorLocation>();
            }
        }
    }
}
