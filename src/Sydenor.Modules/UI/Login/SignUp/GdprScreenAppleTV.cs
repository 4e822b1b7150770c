/*
 * The Apple TV GDPR screen reuses the desktop layout and navigation unchanged.
 */
namespace Sydenor.UI.Login.SignUp
{
  public class GdprScreenAppleTV : GdprScreenDesktop
  {
  }
}
