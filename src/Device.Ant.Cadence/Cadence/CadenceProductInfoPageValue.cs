/*
 * The product page passes bytes 1, 2 and 3, in order, to ProductInfo, a type from the heart rate
 * namespace.
 */
using Sydenor.Backend.Device.Ant.HeartRate;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public class CadenceProductInfoPageValue : BaseCadencePageValue
    {
        public ProductInfo ProductInfo { get; }

        public CadenceProductInfoPageValue(byte[] data) : base(data)
        {
            ProductInfo = new ProductInfo(data[1], data[2], data[3]);
        }
    }
}
