namespace Sydenor.Backend.Device.Ant.Tacx {
    /// <summary>
    /// Tacx model numbers, Tacx sends its article number (T-number) as model number.
    /// </summary>
    public enum ModelNumber : ushort {
        HearRateBeltSmart = 1994,
        GeniusSmart = 2080,
        VortexSmart = 2180,
        FlowSmart = 2240,
        SatoriSmart = 2400,
        BushidoSmart = 2780,
        NeoSmart = 2800,
        Neo2Smart = 2850,
        Neo2TSmart = 2875,
        FluxSmart = 2900,
        Magnum = 2950,
        Flux2Smart = 2980,
        NeoSmartBike = 8000,
    }
}
