/*
 * Names the way a user logged in, a remembered login included.
 */
namespace Sydenor.Backend.Analytics.GoogleAnalytic
{
    public enum GaLoginType
    {
        Standard,
        Facebook,
        Apple,
        Remembered,
    }
}
