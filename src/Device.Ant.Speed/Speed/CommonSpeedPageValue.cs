/*
 * Speed page that carries only the base revolution data, with no fields of its own.
 */
namespace Sydenor.Backend.Device.Ant.Speed
{
    public class CommonSpeedPageValue : BaseSpeedPageValue
    {
        public CommonSpeedPageValue(byte[] data) : base(data) 
        { }
    }
}
