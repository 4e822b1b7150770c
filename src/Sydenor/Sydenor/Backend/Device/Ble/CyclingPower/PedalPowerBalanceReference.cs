namespace Sydenor.Backend.Device.Ble.CyclingPower
{
    /// <summary>
    /// Which pedal the Pedal Power Balance of the Cycling Power Measurement refers to.
    /// </summary>
    public enum PedalPowerBalanceReference
    {
        Unknown = 0,
        Left = 1
    }
}
