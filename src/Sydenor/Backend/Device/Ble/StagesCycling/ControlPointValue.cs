/*
 * Parses a notification from the characteristic identified as StagesRead. The first byte becomes
 * the operation code and the remaining bytes become the response payload. For the GetSetWeight
 * code, the payload is decoded further into system weight parameters. Null, empty or wrongly sized
 * input throws ArgumentException instead of producing a partial value.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.StagesCycling
{
    public class ControlPointValue : Characteristic.BaseCharacteristicValue
    {
        public OperationCode OperationCode { get; }
        public byte[] ResponseData { get; }
        public SystemWeightParams SystemWeightParams { get; }

        public ControlPointValue(byte[] data) : base(BleApi.Characteristics.StagesRead, data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }
            
            // Any byte value is cast with no range check. An unnamed code therefore passes through
            // as a raw enum value and leaves SystemWeightParams null.
            OperationCode = (OperationCode) BitConvertHelper.ToUInt8(data, 0);
            ResponseData = data.Skip(1).ToArray();

            if (OperationCode == OperationCode.GetSetWeight)
            {
                if (ResponseData.Length != 5)
                {
                    throw new ArgumentException(
                        "Invalid data for " + Id.ToLogString() + "; " + $"OpCode: {OperationCode}, Data: {ResponseData.ToHexString()}.", nameof(ResponseData)
                    );
                }

                // The payload must be exactly five bytes. Its leading byte is dropped and the
                // other four feed SystemWeightParams. For example, a six-byte notification gives a
                // five-byte payload and four weight bytes.
                SystemWeightParams = new SystemWeightParams(ResponseData.Skip(1).ToArray());
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }
}
