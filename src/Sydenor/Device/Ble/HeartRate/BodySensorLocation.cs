/*
 * Where a heart-rate sensor is worn, numbered 0 to 6; a raw value above 6 has no named member.
 */
namespace Sydenor.Backend.Device.Ble.HeartRate
{
    public enum BodySensorLocation
    {
        Other = 0,
        Chest = 1,
        Wrist = 2,
        Finger = 3,
        Hand = 4,
        EarLobe = 5,
        Foot = 6
    }
}
