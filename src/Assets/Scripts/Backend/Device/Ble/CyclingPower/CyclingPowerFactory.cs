/*
 * Builds outgoing cycling power control point requests: a lone op code byte to ask for the crank
 * length, or the set op code followed by the parameter bytes of a CrankLengthParams.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    public static class CyclingPowerFactory
    {
        public static byte[] RequestCrankLengthPacket()
        {
            var writer = new MemoryStreamWriter(1);
            writer.Write((byte)ControlPointOpCodes.RequestCrankLength);
            return writer.GetBytes();
        }

        public static byte[] SetCrankLengthPacket(CrankLengthParams parameters)
        {
            // Sized for the op code byte plus the two crank length bytes.
            var writer = new MemoryStreamWriter(3);
            writer.Write((byte)ControlPointOpCodes.SetCrankLength);
            writer.Write(parameters.ByteData);
            return writer.GetBytes();
        }
    }
}
