/*
 * Reads bytes 1 to 3 of the product information page as hardware version, software version and
 * model number, on top of the shared heart rate fields.
 */
namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class HeartRateProductInfoPageValue : BaseHeartRatePageValue
    {
        public ProductInfo ProductInfo { get; }

        public HeartRateProductInfoPageValue(byte[] data) : base(data)
        {
            ProductInfo = new ProductInfo(data[1], data[2], data[3]);
        }
    }
}
