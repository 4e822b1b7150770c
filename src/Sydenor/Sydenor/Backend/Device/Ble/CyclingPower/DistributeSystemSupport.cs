namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    /// <summary>
    /// Distribute System Support field (bits 20-21) of the Cycling Power Feature.
    /// </summary>
    public enum DistributeSystemSupport
    {
        Unspecified = 0,
        NotForUseInDistributedSystem = 1,
        CanBeUsedInDistributedSystem = 2,
        Reserved = 3
    }
}
