using System;

namespace Sydenor.Backend.Api
{
    /// <summary>
    /// The API answered with a response that cannot be used.
    /// </summary>
    public class ApiWrongResponseException : ApiException
    {
        public ApiWrongResponseException(string message)
            : base(message)
        {
        }

        public ApiWrongResponseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
