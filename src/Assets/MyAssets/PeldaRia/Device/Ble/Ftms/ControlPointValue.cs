/*
 * Parses a fitness machine control point response into the echoed request op code, a result code
 * and optional typed parameters, and maps that result onto the generic command response codes. The
 * constructor checks that the leading byte is the response op code and reads the request and
 * result from the next two bytes. It then decodes any trailing bytes into power, slope,
 * circumference or spin-down parameters, chosen by the request op code.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public static class ControlPointResponseValueExtension
    {
        /// <summary>
        /// OperationFailed and ControlNotPermitted both map to OperationFailed, and any value not
        /// listed, including Reserved, maps to UnexpectedResult.
        /// </summary>
        public static CommandResponseCode ToDeviceCommandResponseCode(this ControlPointResponseValue resultCode)
        {
            switch (resultCode)
            {
                case ControlPointResponseValue.Success:
                    return CommandResponseCode.Success;
                case ControlPointResponseValue.InvalidParameter:
                    return CommandResponseCode.InvalidParameter;
                case ControlPointResponseValue.NotSupported:
                    return CommandResponseCode.NotSupported;
                case ControlPointResponseValue.OperationFailed:
                case ControlPointResponseValue.ControlNotPermitted:
                    return CommandResponseCode.OperationFailed;
                default:
                    return CommandResponseCode.UnexpectedResult;
            }
        }
    }

    public class ControlPointValue : BaseCharacteristicValue
    {
        public ControlPointValue(byte[] data)
            : base(BleApi.Characteristics.FitnessMachineControlPoint, data)
        {
            // Three bytes are the minimum: the response op code, the request op code and the
            // result.
            if (data == null || data.Length < 3)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }
            ResponseCode = (ControlPointOpCode)BitConvertHelper.ToUInt8(data, index: 0);
            if (ResponseCode != ControlPointOpCode.ResponseOpCode)
            {
                throw new ArgumentException($"Invalid FtmsControlPointResponseValue op code received: {ResponseCode}, " +
                                            $"should be {ControlPointOpCode.ResponseOpCode}\n" +
                                            $"{data.ToHexString()}.", nameof(data));
            }

            RequestCode = (ControlPointOpCode) BitConvertHelper.ToUInt8(data, index: 1);
            Result = (ControlPointResponseValue)BitConvertHelper.ToUInt8(data, index: 2);

            // A result byte above 5 is replaced by Reserved and parsing stops there, so Parameters
            // and every typed parameter property stay null.
            if ((byte)Result > 5)
            {
                Result = ControlPointResponseValue.Reserved;
                return;
            }
            // A bare three-byte response carries no parameters, which leaves Parameters null
            // rather than empty.
            if (data.Length == 3)
            {
                return;
            }
            Parameters = data.Skip(3).ToArray();

            // Each typed parameter is built only when enough bytes follow, using the leading 2, 6,
            // 2 or 4 bytes and ignoring the rest. Any other request op code keeps only the raw
            // Parameters.
            switch (RequestCode)
            {
                case ControlPointOpCode.TargetPower:
                    if (Parameters.Length > 1)
                    {
                        PowerParams = new PowerParams(Parameters.Take(2).ToArray());
                    }
                    break;
                case ControlPointOpCode.IndoorBikeSimulationParameter:
                    if (Parameters.Length > 5)
                    {
                        SlopeParams = new SlopeParams(Parameters.Take(6).ToArray());
                    }
                    break;
                case ControlPointOpCode.WheelCircumference:
                    if (Parameters.Length > 1)
                    {
                        CircumferenceParams = new CircumferenceParams(Parameters.Take(2).ToArray());
                    }
                    break;
                case ControlPointOpCode.SpinDown:
                    if (Parameters.Length > 3)
                    {
                        SpinDownParams = new SpinDownParams(Parameters.Take(4).ToArray());
                    }
                    break;
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            return Result.ToDeviceCommandResponseCode();
        }

        public ControlPointOpCode ResponseCode { get; }
        public ControlPointOpCode RequestCode { get; }
        public ControlPointResponseValue Result { get; }
        /// <summary>
        /// Holds the bytes after the first three, or null when none follow or the result was out of
        /// range.
        /// </summary>
        public byte[] Parameters { get; }

        public PowerParams PowerParams { get; }
        /// <summary>
        /// These shortcut properties are null whenever the matching parameter object was not
        /// parsed.
        /// </summary>
        public short? Power => PowerParams?.Power;

        public CircumferenceParams CircumferenceParams { get; }
        public double? Circumference => CircumferenceParams?.Circumference;

        public SlopeParams SlopeParams { get; }
        public double? Slope => SlopeParams?.Slope;

        public SpinDownParams SpinDownParams { get; }
    }
}
