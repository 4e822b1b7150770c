/*
 * An ApiException subtype carrying only a message, raised for not-authorized API failures.
 */
using Sydenor.Backend.Api;

namespace Sydenor.Backend.TrainingPeaks
{
    public class ApiNotAuthorizedException : ApiException
    {
        public ApiNotAuthorizedException(string message) : base(message)
        {
        }
    }
}
