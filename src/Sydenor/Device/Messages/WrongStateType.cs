/*
 * Subtypes of a wrong-state condition; 0 is Unspecified, so a default value carries no detail.
 */
namespace Sydenor.Backend.Device.Messages
{
    public enum WrongStateType
    {
        Unspecified = 0,
        UnableToGetCapabilitiesCorrect = 1
    }
}
