namespace Sydenor.Backend.Api
{
    /// <summary>
    /// The API answered with an error (<see cref="ApiError"/>).
    /// </summary>
    public class ApiErrorException : ApiException
    {
        public ApiError Error { get; }

        public ApiErrorException(ApiError error)
            : base(error.Message)
        {
            Error = error;
        }
    }
}
