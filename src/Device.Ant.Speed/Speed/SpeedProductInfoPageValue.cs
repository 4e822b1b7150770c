/*
 * Speed page that also passes bytes 1, 2 and 3 into ProductInfo, whose model, hardware and
 * software numbers SpeedDevice reads.
 */
using Sydenor.Backend.Device.Ant.HeartRate;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public class SpeedProductInfoPageValue : BaseSpeedPageValue
    {
        public ProductInfo ProductInfo { get; }

        public SpeedProductInfoPageValue(byte[] data) : base(data)
        { 
            ProductInfo = new ProductInfo(data[1], data[2], data[3]);
        }
    }
}
