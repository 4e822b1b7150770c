namespace Sydenor.Backend.Device.Ant.HeartRate
{
    /// <summary>
    /// Product information of the ANT+ device specific "product information" page 0x03
    /// (Heart Rate, Bike Speed, Bike Cadence): byte 1 hardware version, byte 2 software version, byte 3 model number.
    /// </summary>
    public class ProductInfo
    {
        public byte HwNumber { get; }
        public byte SwNumber { get; }
        public byte ModelNumber { get; }

        public ProductInfo(byte hwNumber, byte swNumber, byte modelNumber)
        {
            HwNumber = hwNumber;
            SwNumber = swNumber;
            ModelNumber = modelNumber;
        }
    }
}
