/*
 * Defines an exception type for backend errors that passes its message and inner exception to the
 * base Exception.
 */
using System;

namespace Sydenor.Backend
{
    public class BackendException : Exception
    {
        public BackendException()
        {
        }

        public BackendException(string message)
            : base(message)
        {
        }

        public BackendException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
