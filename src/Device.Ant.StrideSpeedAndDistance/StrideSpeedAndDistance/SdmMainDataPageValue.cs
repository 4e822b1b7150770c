/*
 * Main data page with no fields beyond those of SdmBaseDataPageValue; SdmDevice reads only its
 * Speed.
 */
namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance
{
    public class SdmMainDataPageValue : SdmBaseDataPageValue
    {
        public SdmMainDataPageValue(byte[] data) : base(data) { }
    }
}
