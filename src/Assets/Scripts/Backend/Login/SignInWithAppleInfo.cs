/*
 * A plain record of an Apple user's id, name and email, saved for sign-in.
 */
namespace Sydenor.Backend.Login
{
    public class SignInWithAppleInfo
    {
        public string UserId;
        public string FirstName;
        public string LastName;
        public string Email;
    }
}
