/*
 * Data pages that carry only the shared revolution time and count fields.
 */
namespace Sydenor.Backend.Device.Ant.Cadence
{
    public class CommonCadencePageValue : BaseCadencePageValue
    {
        public CommonCadencePageValue(byte[] data) : base(data)
        { }
    }
}
