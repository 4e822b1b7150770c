/*
 * Login kinds: remembered, credentials, Facebook or Apple, numbered 0 to 3.
 */
namespace Sydenor.UI.Login
{
	public enum LoginType
	{
		Remembered,
		Credentials,
		Facebook,
        Apple
    }
}
