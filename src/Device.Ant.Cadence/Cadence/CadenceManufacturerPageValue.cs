/*
 * The manufacturer page reads byte 1 as the manufacturer id and bytes 2-3 as the 16-bit serial
 * number, which CadenceDevice combines with the device number.
 */
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public class CadenceManufacturerPageValue : BaseCadencePageValue
    {
        public ManufacturerId RawManufacturerId { get; }
        public ushort SerialNumber { get; }

        public CadenceManufacturerPageValue(byte[] data) : base(data)
        {
            RawManufacturerId = (ManufacturerId) data[1];
            SerialNumber = BitConvertHelper.ToUInt16(data, 2);
        }
    }
}
