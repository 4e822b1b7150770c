namespace Sydenor.Backend
{
    /// <summary>
    /// Attributes of the samples defined by Sydenor specification (the ids are the API's "atributeid").
    /// </summary>
    public enum SydenorAttribute
    {
        None = 0,
        HeartRate = 1,
        Cadence = 2,
        Speed = 3,
        Power = 4,
        PowerBalance = 5,
        PowerLeft = 6,
        PowerRight = 7,
        AveragePower = 8,
        Latitude = 9,
        Longitude = 10,
        Altitude = 11,
        Distance = 12,
        RealityLevel = 13,
        TargetPower = 14,
        TargetPowerPerKg = 15,
        TargetFTP = 16,
        TargetSlope = 17,
    }
}
