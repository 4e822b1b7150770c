namespace Sydenor.Backend.Device.Ant {
    /// <summary>
    /// ANT+ manufacturer ids (ANT+ Managed Network manufacturer list, same as FIT "manufacturer").
    /// </summary>
    public enum ManufacturerId : ushort {
        saris = 9,
        allaria_fitness = 32,
        xplova = 45,
        _4iiiis = 51,
        bkool = 67,
        stages_cycling = 69,
        wattbike = 73,
        tacx = 89,
        versa_design = 130,
    }
}
