// Stand-in for AiUnity.NLog.Core.Common.AssertException (AiUnity NLog asset): thrown by targets for Assert-level events.
using System;

namespace AiUnity.NLog.Core.Common
{
    public class AssertException : Exception
    {
        public AssertException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
