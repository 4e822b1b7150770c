using System;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// The API could not be reached (no connection, timeout).
    /// </summary>
    public class ApiNetworkException : ApiException
    {
        public ApiNetworkException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
