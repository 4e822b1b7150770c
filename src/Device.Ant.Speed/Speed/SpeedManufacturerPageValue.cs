/*
 * Speed page that also reads a manufacturer id from byte 1 and a 16-bit serial from bytes 2 and 3;
 * the Manufacturer text is derived from the id each time it is read.
 */
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public class SpeedManufacturerPageValue : BaseSpeedPageValue
    {
        public ManufacturerId RawManufacturerId { get; }
        public ushort SerialNumber { get; }

        public string Manufacturer => RawManufacturerId.ManufacturerToString();

        public SpeedManufacturerPageValue(byte[] data) : base(data)
        {
            RawManufacturerId = (ManufacturerId) data[1];
            SerialNumber = BitConvertHelper.ToUInt16(data, 2);
        }
    }
}
