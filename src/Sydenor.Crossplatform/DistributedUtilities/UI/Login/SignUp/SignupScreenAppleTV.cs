/*
 * Apple TV reuses the desktop sign-up screen, including its navigation, unchanged.
 */
namespace Sydenor.UI.Login.SignUp
{
    public class SignupScreenAppleTV : SignupScreenDesktop
    {
    }
}
