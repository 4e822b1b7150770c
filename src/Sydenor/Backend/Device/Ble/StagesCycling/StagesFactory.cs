/*
 * Builds the packet written to set system weight: two fixed leading bytes, then the weight
 * parameters' own byte encoding, in that order.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.StagesCycling
{
    public static class StagesFactory
    {
        public static byte[] SetSystemWeightPacket(SystemWeightParams p)
        {
            var stream = new MemoryStreamWriter();
            stream.Write((byte) 0x03);
            stream.Write((byte) 0x01);
            stream.Write(p.ByteData);
            return stream.GetBytes();
        }
    }
}
