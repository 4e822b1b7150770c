namespace Sydenor.Backend.Device.Ant {
    /// <summary>
    /// Device type of the ANT channel id, as given by the ANT+ device profiles.
    /// </summary>
    public enum AntDeviceType : byte {
        BikePower = 0x0B,
        /// <summary>ANT+ Controls</summary>
        RemoteControl = 0x10,
        FitnessEquipment = 0x11,
        HeartRate = 0x78,
        SpeedAndCadence = 0x79,
        CadenceOnly = 0x7A,
        SpeedOnly = 0x7B,
        StrideSpeedAndDistance = 0x7C,

        // devices without ANT+ device profile, they are shown but cannot be created
        Hub = 0xF0,
        PowerBeam = 0xF1,
        GarminRunningPod = 0xF2,
    }
}
