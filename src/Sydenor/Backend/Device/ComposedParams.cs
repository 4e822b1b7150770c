/*
 * Pairs two parameter objects and encodes them as the first one's bytes followed by the second's,
 * e.g. 2 and 3 bytes give 5.
 */
using System.Linq;

namespace Sydenor.Backend.Device
{
    public class ComposedParams<T1, T2> : BaseParams
        where T1 : BaseParams
        where T2 : BaseParams
    {
        public T1 Param1 { get; }
        public T2 Param2 { get; }

        public ComposedParams(T1 param1, T2 param2)
        {
            Param1 = param1;
            Param2 = param2;
        }

        protected override byte[] GenerateBytes() => Param1.ByteData.Concat(Param2.ByteData).ToArray();
    }
}
