namespace Sydenor.Backend.Device.Ant.Saris
{
    /// <summary>
    /// Saris model numbers.
    /// </summary>
    public enum ModelNumber : ushort
    {
        HammerH1H2 = 28,
        Magnus = 29,
        HammerH3 = 30,
        MagnusM2 = 31,
    }
}
