/*
 * Parses the seven-byte PnP ID characteristic into a PnPId and rejects null or any other length.
 */
#region

using System;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.Extension;
using PeldaRia.Utils;

#endregion

namespace Sydenor.Backend.Device.Ble.DeviceInformation
{
    public class PnPIdCharacteristicValue : SuccessOnlyCharacteristicValue
    {
        public PnPId PnPId { get; }

        public PnPIdCharacteristicValue(byte[] data) : base(BleApi.Characteristics.PnPId, data)
        {
            if (data == null || data.Length != 7)
            {
                throw new ArgumentException(
                    $"Invalid data for {Id.ToLogString()} {data?.ToHexString()}.", nameof(data));
            }

            // Byte 0 is the vendor id source, followed by three 16-bit values at offsets 1, 3 and
            // 5 for vendor id, product id and product version.
            PnPId = new PnPId(
                (VendorIdSource) BitConvertHelper.ToUInt8(data, 0),
                BitConvertHelper.ToUInt16(data, 1),
                BitConvertHelper.ToUInt16(data, 3),
                BitConvertHelper.ToUInt16(data, 5));
        }
    }
}
