using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    /// <summary>
    /// Page 0x02: byte 1 manufacturer id, bytes 2-3 upper 16 bits of the serial number.
    /// </summary>
    public class HeartRateManufacturerPageValue : BaseHeartRatePageValue
    {
        public ManufacturerId RawManufacturerId { get; }
        public ushort SerialNumber { get; }

        public HeartRateManufacturerPageValue(byte[] data) : base(data)
        {
            RawManufacturerId = (ManufacturerId) data[1];
            SerialNumber = BitConvertHelper.ToUInt16(data, 2);
        }
    }
}
