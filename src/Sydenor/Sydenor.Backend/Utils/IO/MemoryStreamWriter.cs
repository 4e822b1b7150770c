/*
 * BinaryWriter bound to its own MemoryStream; GetBytes returns a copy of the bytes written so far.
 */
using System.IO;

namespace Sydenor.Backend.Utils.IO
{
    /// <summary>
    /// Implements <see cref="BinaryWriter"/> with underlying <see cref="MemoryStream"/>.
    /// </summary>
    /// <seealso cref="System.IO.BinaryWriter" />
    public class MemoryStreamWriter : BinaryWriter
    {
        public MemoryStreamWriter() : base(new MemoryStream()) { }

        public MemoryStreamWriter(int initialSize) : base(new MemoryStream(initialSize)) { }

        /// <summary>
        /// With a fixed buffer the stream cannot grow, so writing past the buffer's length throws
        /// NotSupportedException.
        /// </summary>
        public MemoryStreamWriter(byte[] fixedBuffer) : base(new MemoryStream(fixedBuffer)) { }

        public byte[] GetBytes()
        {
            return ((MemoryStream)OutStream).ToArray();
        }
    }
}
