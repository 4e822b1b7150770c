using System.IO;
using System.Text;

namespace PeldaRia.Utils
{
  /// <summary>
  /// Read-only stream of the bytes of a string in the given encoding.
  /// </summary>
  public class StringReaderStream : MemoryStream
  {
    public StringReaderStream(string str, Encoding encoding) : base(encoding.GetBytes(str), false)
    {
    }
  }
}
