namespace Sydenor.Backend.Device.Ant.StagesCycling
{
    /// <summary>
    /// Stages Cycling model numbers.
    /// </summary>
    public enum ModelNumber : ushort
    {
        PowerMeter = 1,
        Sb20 = 2,
    }
}
