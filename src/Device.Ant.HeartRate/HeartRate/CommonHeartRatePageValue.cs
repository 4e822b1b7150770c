/*
 * Reads only the shared heart rate fields, for pages without a dedicated reader.
 */
namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class CommonHeartRatePageValue : BaseHeartRatePageValue
    {
        public CommonHeartRatePageValue(byte[] data) : base(data)
        { }
    }
}
