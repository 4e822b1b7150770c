/*
 * Validates a 13-byte frame from the Tacx FEC read characteristic and hands its 8-byte page
 * payload to the FE page parser. A wrong length, leading byte or checksum throws
 * ArgumentException.
 */
using System;
using System.Linq;
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Device.Tacx;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ble.Tacx
{
    public class TacxValue : Characteristic.SuccessOnlyCharacteristicValue
    {
        private const int SyncByte = 0xA4;

        public byte[] PageData { get; }
        public BaseAntPlusPageValue FePageValue { get; }

        public TacxValue(byte[] data) : base(BleApi.Characteristics.TacxFecRead, data)
        {
            if (data == null || data.Length != 13 || data[0] != SyncByte)
            {
                throw new ArgumentException("Invalid data for " + Id.ToLogString() + " " + data?.ToHexString() + ".", nameof(data));
            }

            // The last byte must equal the checksum computed over bytes 0 through 11.
            if (data[12] != TacxFactory.CheckSum(data.Take(12).ToArray()))
            {
                throw new ArgumentException("Invalid checksum for " + Id.ToLogString() + " " + data.ToHexString() + ".", nameof(data));
            }

            // Bytes 4 through 11 form the page. Bytes 1 through 3 are checked only through the
            // checksum and are not kept.
            PageData = data.Skip(4).Take(8).ToArray();
            FePageValue = FePageFactory.ParsePage(PageData);
        }
    }
}
