namespace Sydenor.Backend.Api
{
    /// <summary>
    /// The API refused the refresh token of the user: the user must log in again.
    /// </summary>
    public class ApiForceLogoutMessage
    {
        public readonly int UserId;

        /// <summary>
        /// The API refused the application itself (unsupported client version).
        /// </summary>
        public readonly bool InvalidClient;

        public ApiForceLogoutMessage(int userId, bool invalidClient)
        {
            UserId = userId;
            InvalidClient = invalidClient;
        }
    }
}
