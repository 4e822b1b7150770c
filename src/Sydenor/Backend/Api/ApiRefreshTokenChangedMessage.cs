namespace Sydenor.Backend.Api
{
    /// <summary>
    /// The API issued a new refresh token for the user.
    /// </summary>
    public class ApiRefreshTokenChangedMessage
    {
        public readonly int UserId;
        public readonly string RefreshToken;

        public ApiRefreshTokenChangedMessage(int userId, string refreshToken)
        {
            UserId = userId;
            RefreshToken = refreshToken;
        }
    }
}
