/*
 * Parses an Allaria control point notification into typed fields and maps the device result onto
 * the app's command response codes. A first byte of 1 marks a response, laid out as request op
 * code, result code, optional status byte and trailing data. Depending on the op code, that
 * trailing data is decoded as a power or grade echo. Other frames set none of the response fields.
 */
using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Allaria {
    public class ControlPointValue : BaseCharacteristicValue {
        private readonly ControlPointOpCode requestCode;

        public bool IsResponse { get; }
        public ResponseCode ResponseCode { get; }
        public ResponseStatusCode? ResponseStatus { get; }
        public byte[] ResponseData { get; }

        public PowerParams PowerParams { get; }

        public ushort? TargetPower => PowerParams?.Power;

        public SlopeParams SlopeParams { get; }

        public double? TargetSlope => SlopeParams?.Slope;

        /// <summary>
        /// Non-response frames report the enum default, so they cannot match a pending request.
        /// </summary>
        public ControlPointOpCode RequestCode => IsResponse ? requestCode : default(ControlPointOpCode);

        public ControlPointValue(byte[] data) : base(BleApi.Characteristics.AllariaControlPoint, data) {
            if (data == null || data.Length <= 0) {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()}" +
                    $" {data?.ToHexString()}.", nameof(data));
            }

            IsResponse = BitConvertHelper.ToUInt8(data, 0) == 1;

            if (IsResponse) {
                // A response needs at least the op code and result code; exactly three bytes
                // leaves ResponseStatus and ResponseData null.
                if (data.Length < 3) {
                    throw new ArgumentException($"Invalid data for {Id.ToLogString()}. " +
                        $"If Response code is {ControlPointOpCode.Response}, " +
                        $"data must contain at least 3 bytes {data.ToHexString()}.", nameof(data));
                }

                requestCode = (ControlPointOpCode)BitConvertHelper.ToUInt8(data, 1);
                ResponseCode = (ResponseCode)BitConvertHelper.ToUInt8(data, 2);

                if (data.Length == 3) {
                    return;
                }

                ResponseStatus = (ResponseStatusCode)BitConvertHelper.ToUInt8(data, 3);

                // Everything after the status byte is data: a 6-byte frame gives 2 data bytes, and
                // a 4-byte frame an empty array.
                var responseDataLength = data.Length - 4;

                ResponseData = new byte[responseDataLength];

                Array.Copy(data, 4, ResponseData, 0, responseDataLength);

                switch (RequestCode) {
                    case ControlPointOpCode.SetErgMode:
                        // Two or more data bytes are needed for an echo; with fewer, PowerParams
                        // or SlopeParams stays null and the service uses the parameters it sent.
                        if (ResponseData.Length > 1) {
                            PowerParams = new PowerParams(ResponseData);
                        }
                        break;
                    case ControlPointOpCode.SetGrade:
                        if (ResponseData.Length > 1) {
                            SlopeParams = new SlopeParams(ResponseData);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Success, unsupported and authentication failure map directly. A trainer error is refined
        /// by its status byte: range and parameter errors become InvalidParameter, and mode or
        /// state errors become OperationFailed. A missing or other status, or an unknown result
        /// code, gives UnexpectedResult.
        /// </summary>
        public override CommandResponseCode ToDeviceCommandResponseCode() {
            switch (ResponseCode) {
                case ResponseCode.Success:
                    return CommandResponseCode.Success;
                case ResponseCode.OperationNotSupported:
                    return CommandResponseCode.NotSupported;
                case ResponseCode.AuthenticateFailed:
                    return CommandResponseCode.OperationFailed;
                case ResponseCode.TrainerError:
                    if (ResponseStatus != null) {
                        switch (ResponseStatus.Value) {
                            case ResponseStatusCode.RangeError:
                            case ResponseStatusCode.InvalidParam:
                                return CommandResponseCode.InvalidParameter;
                            case ResponseStatusCode.WrongMode:
                            case ResponseStatusCode.WrongState:
                                return CommandResponseCode.OperationFailed;
                        }
                    }
                    return CommandResponseCode.UnexpectedResult;
                default:
                    return CommandResponseCode.UnexpectedResult;
            }
        }
    }
}
