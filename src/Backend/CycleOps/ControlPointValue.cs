/*
 * Parses a CycleOps control point notification into the echoed op code and the result. For
 * control-and-target requests it also reads the control type and its target. Only power and slope
 * targets are decoded; any other control type leaves both parameter objects null, and so
 * TargetPower is null too.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    /// <summary>
    /// Response of the CycleOps control point: request op code (int16), result code, control type and
    /// for the control and target requests the target parameters (4 bytes).
    /// </summary>
    public class ControlPointValue : BaseCharacteristicValue
    {
        public CycleOpsControlPointOpCode RequestCommand { get; }
        public ControlPointResponseValue Result { get; }
        public ControlType RequestControlType { get; }
        public PowerParams PowerParams { get; }
        public SlopeParams SlopeParams { get; }
        public short? TargetPower => PowerParams?.Power;

        public ControlPointValue(byte[] data) : base(BleApi.Characteristics.CycleOpsControlPoint, data)
        {
            // Three bytes is the minimum: two for the op code and one for the result.
            if (data == null || data.Length < 3)
            {
                throw new ArgumentException($"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }

            RequestCommand = (CycleOpsControlPointOpCode) BitConvertHelper.ToInt16(data, 0);
            Result = (ControlPointResponseValue) BitConvertHelper.ToUInt8(data, 2);

            // A control-and-target response shorter than 8 bytes keeps only the op code and the
            // result. RequestControlType then stays at its default of 0, which is neither control
            // type.
            if ((RequestCommand == CycleOpsControlPointOpCode.SetControlAndTarget ||
                 RequestCommand == CycleOpsControlPointOpCode.GetControlAndTarget) && data.Length >= 8)
            {
                RequestControlType = (ControlType) BitConvertHelper.ToUInt8(data, 3);
                // Bytes 4 to 7. For example, an 8 byte SetControlAndTarget response whose byte 3
                // is 0x01 gets a PowerParams built from these four bytes.
                var target = data.Skip(4).Take(4).ToArray();
                switch (RequestControlType)
                {
                    case ControlType.ManualPower:
                        PowerParams = new PowerParams(target);
                        break;
                    case ControlType.ManualSlope:
                        SlopeParams = new SlopeParams(target);
                        break;
                }
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            return Result.ToDeviceCommandResponseCode();
        }
    }
}
