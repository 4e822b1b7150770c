namespace Sydenor.Backend.Device.Ant.Allaria {
    /// <summary>
    /// Allaria Fitness model numbers (common page 0x50 / product information).
    /// </summary>
    public enum ModelNumber : ushort {
        Kickr = 1,
        Snap = 2,
        TickrRun = 3,
        Core = 4,
        KickrBike = 5,
    }
}
