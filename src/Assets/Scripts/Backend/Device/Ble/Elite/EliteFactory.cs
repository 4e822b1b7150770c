using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ble.Elite
{
    /// <summary>
    /// Builds the packets written to the Elite trainer characteristics.
    /// </summary>
    public static class EliteFactory
    {
        // Op codes of the Elite break characteristic
        private const byte SetPowerOpCode = 0x01;
        private const byte SetSimOpCode = 0x02;

        /// <summary>
        /// System weight goes alone to its own characteristic.
        /// </summary>
        public static byte[] SetSystemWeightPacket(SystemWeightParams p)
        {
            return p.ByteData;
        }

        public static byte[] SetPowerPacket(PowerParams p)
        {
            var writer = new MemoryStreamWriter();
            writer.Write(SetPowerOpCode);
            writer.Write(p.ByteData);
            return writer.GetBytes();
        }

        public static byte[] SetSimPacket(SimModeParams p)
        {
            var writer = new MemoryStreamWriter();
            writer.Write(SetSimOpCode);
            writer.Write(p.ByteData);
            return writer.GetBytes();
        }
    }
}
