/*
 * Builds the set-control-and-target write for a CycleOps trainer. The op code goes first, then the
 * control type byte, then the target bytes of the power or slope parameters.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    /// <summary>
    /// Builds the 10 byte CycleOps control point packets: op code (int16), control type, target parameters.
    /// </summary>
    public static class CycleOpsFactory
    {
        public const int PacketSize = 10;

        public static byte[] SetPowerPacket(PowerParams p)
        {
            return SetControlAndTargetPacket(ControlType.ManualPower, p.ByteData);
        }

        public static byte[] SetSlopePacket(SlopeParams p)
        {
            return SetControlAndTargetPacket(ControlType.ManualSlope, p.ByteData);
        }

        private static byte[] SetControlAndTargetPacket(ControlType controlType, byte[] target)
        {
            // Writing starts at offset 0 of a new buffer of PacketSize bytes: the op code fills
            // bytes 0 and 1, the control type byte 2, and the target starts at 3.
            var writer = new MemoryStreamWriter(new byte[PacketSize]);
            writer.Write((short) CycleOpsControlPointOpCode.SetControlAndTarget);
            writer.Write((byte) controlType);
            writer.Write(target);
            return writer.GetBytes();
        }
    }
}
