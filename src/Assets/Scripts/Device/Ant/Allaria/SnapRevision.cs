namespace Sydenor.Backend.Device.Ant.Allaria {
    /// <summary>
    /// Hardware revisions of the Snap model: 1st generation (early, late) and 2nd generation.
    /// </summary>
    public enum SnapRevision : byte {
        SnapEarly = 1,
        SnapLate = 2,
        KickrSnap14 = 3,
        KickrSnap2Plus = 4,
    }
}
