namespace Sydenor.Backend.Device.Ant.Allaria {
    /// <summary>
    /// Hardware revisions of the Kickr (and Kickr Bike) model.
    /// </summary>
    public enum KickrRevision : byte {
        Kickr14 = 1,
        Kickr16 = 2,
        Kickr17 = 3,
        Kickr18 = 4,
    }
}
