using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    /// <summary>
    /// Reply from the CycleOps FTMS system weight characteristic. Any malformed frame throws
    /// ArgumentException from the constructor.
    /// </summary>
    public class SystemWeightValue : BaseCharacteristicValue
    {
        public const int ResponseCode = 0x80;

        private readonly SystemWeightCommands command;

        public SystemWeightCommands Command => command;

        private readonly ControlPointResponseValue resultCode;

        public ControlPointResponseValue ResultCode => resultCode;

        public SystemWeightParams WeightParams { get; }

        public SystemWeightValue(byte[] data) : base(BleApi.Characteristics.CycleOpsFtmsSystemWeight, data)
        {
            // Fewer than the three header bytes is rejected before any byte is read.
            if (data == null || data.Length < 3)
            {
                throw CreateException("Invalid data length");
            }

            // FFMS system weight response bytes
            // [0] - always has value 0x80
            // [1] - required command for response were sent
            // [2] - result code
            // [3] - user weight byte0 (value is weight / 100) [only when response comes for GetSystemWeight]
            // [4] - user weight byte1 (value is weight / 100) [only when response comes for GetSystemWeight]
            // [5] - bike weight byte0 (value is weight / 100) [only when response comes for GetSystemWeight]
            // [6] - bike weight byte1 (value is weight / 100) [only when response comes for GetSystemWeight]
            if (ResponseCode != BitConvertHelper.ToUInt8(data, 0))
            {
                throw CreateException("Invalid first byte");
            }

            // Unknown command or result bytes are rejected rather than cast to an undefined enum
            // value.
            if (!EnumUtils<SystemWeightCommands>.TryConvert(BitConvertHelper.ToUInt8(data, 1), out command))
            {
                throw CreateException("Unknown command response");
            }

            if (!EnumUtils<ControlPointResponseValue>.TryConvert(BitConvertHelper.ToUInt8(data, 2), out resultCode))
            {
                throw CreateException("Unknown result code response");
            }

            // Only a successful GetSystemWeight carries weights, and then exactly 7 bytes are
            // required. Every other reply leaves WeightParams null, and any extra bytes are
            // ignored.
            if (Command == SystemWeightCommands.GetSystemWeight && ResultCode == ControlPointResponseValue.Success)
            {
                if (data.Length != 7)
                {
                    throw CreateException($"Data for command [{Command}] must contains 7 bytes");
                }

                // Bytes 3 to 6 are decoded by SystemWeightParams; a user field of 7550 means
                // 75.50.
                WeightParams = new SystemWeightParams(data.Skip(3).ToArray());
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode()
        {
            // The mapping to device command codes comes from ControlPointResponseValue, the same
            // result set the SC control point uses.
            return ResultCode.ToDeviceCommandResponseCode();
        }

        private ArgumentException CreateException(string text)
        {
            return new ArgumentException(
                $"Invalid data for {Id.ToLogString()}. {text} {RawData?.ToHexString()}.");
        }
    }
}
