/*
 * Pairs the OAuth2 token and the user profile that ApiOperationPostUser reads back.
 */
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.User
{
    public class PostUserData
    {
        public OAuth2Token Token;
        public UserData UserData;
    }
}
