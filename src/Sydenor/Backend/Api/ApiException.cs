/*
 * Base exception for failed API requests, built from a message alone or from a message with its
 * cause.
 */
using System;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// API request failed.
    /// </summary>
    public class ApiException : BackendException
    {
        public ApiException(string message)
            : base(message)
        {
        }

        public ApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
