/*
 * Builds fitness machine control point write packets by putting the matching op code byte in front
 * of a parameter object's encoded bytes: target power for power parameters, and indoor bike
 * simulation for slope parameters.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    public static class FtmsFactory
    {
        public static byte[] SetPowerPacket(PowerParams p)
        {
            MemoryStreamWriter writer = new MemoryStreamWriter();
            writer.Write((byte)ControlPointOpCode.TargetPower);
            writer.Write(p.ByteData);
            return writer.GetBytes();
        }

        public static byte[] SetSlopePacket(SlopeParams p)
        {
            MemoryStreamWriter writer = new MemoryStreamWriter();
            writer.Write((byte)ControlPointOpCode.IndoorBikeSimulationParameter);
            writer.Write(p.ByteData);
            return writer.GetBytes();
        }
    }
}
