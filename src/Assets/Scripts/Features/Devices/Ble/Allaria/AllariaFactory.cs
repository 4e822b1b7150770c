/*
 * Builds control point packets for the Allaria service. Each method writes a one-byte op code from
 * ControlPointOpCode and then appends the parameter object's encoded bytes, so the op code always
 * leads. The ERG, simulation and grade packets differ only in that op code and payload.
 */
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Ble.Allaria {
    public static class AllariaFactory {
        public static byte[] SetPowerPacket(PowerParams p) {
            var streamWriter = new MemoryStreamWriter();

            streamWriter.Write((byte)ControlPointOpCode.SetErgMode);
            streamWriter.Write(p.ByteData);

            return streamWriter.GetBytes();
        }

        public static byte[] SetSimPacket(SimSettingParams p) {
            var streamWriter = new MemoryStreamWriter();

            streamWriter.Write((byte)ControlPointOpCode.SetSimMode);
            streamWriter.Write(p.ByteData);

            return streamWriter.GetBytes();
        }

        public static byte[] SetSlopePacket(SlopeParams p) {
            var streamWriter = new MemoryStreamWriter();

            streamWriter.Write((byte)ControlPointOpCode.SetGrade);
            streamWriter.Write(p.ByteData);

            return streamWriter.GetBytes();
        }
    }
}
