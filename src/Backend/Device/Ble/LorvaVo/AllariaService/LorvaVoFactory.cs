/*
 * Builds LorvaVo command packets by writing a fixed 16-bit prefix value and then the parameter
 * object's encoded bytes. The power and slope packets differ only in that prefix and payload.
 */
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Ble.LorvaVo
{
    public static class LorvaVoFactory
    {
        public static byte[] SetPowerPacket(PowerParams p)
        {
            var streamWriter = new MemoryStreamWriter();

            streamWriter.Write((ushort)256);
            streamWriter.Write(p.ByteData);

            return streamWriter.GetBytes();
        }

        public static byte[] SetSlopePacket(SimModeParams p)
        {
            var streamWriter = new MemoryStreamWriter();

            streamWriter.Write((ushort)489);
            streamWriter.Write(p.ByteData);

            return streamWriter.GetBytes();
        }
    }
}
