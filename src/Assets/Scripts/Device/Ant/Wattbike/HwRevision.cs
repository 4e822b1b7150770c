namespace Sydenor.Backend.Device.Ant.Wattbike {
    /// <summary>
    /// Hardware revisions of the Wattbike Atom (model 26).
    /// </summary>
    public enum HwRevision : byte {
        AtomR1_2017 = 1,
        AtomR2_2020 = 2,
    }
}
