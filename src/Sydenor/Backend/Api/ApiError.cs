namespace Sydenor.Backend.Api
{
    /// <summary>
    /// Error returned by the API in the body of an unsuccessful response.
    /// </summary>
    public class ApiError
    {
        public int Code;
        public string Message;
    }
}
