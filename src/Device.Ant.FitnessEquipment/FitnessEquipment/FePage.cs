/*
 * Lists the FE-C page numbers this program reads or sends. Each member's value is the byte found
 * in byte 0 of a page, and each name ends with that number in hex.
 */
namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// ANT+ Fitness Equipment (FE-C) data pages.
    /// </summary>
    public enum FePage : byte
    {
        GeneralFeDataPage0X10 = 0x10,
        GeneralSettingsPage0X11 = 0x11,
        SpecificTrainerDataPage0X19 = 0x19,
        TrainerTorqueDataPage0X1A = 0x1A,
        /// <summary>
        /// Pages 0x31 to 0x33 are control pages sent to the trainer, and command status page 0x47
        /// echoes them back.
        /// </summary>
        TargetPowerControlPage0X31 = 0x31,
        WindResistanceControlPage0X32 = 0x32,
        TrackResistanceControlPage0X33 = 0x33,
        FeCapabilitiesPage0X36 = 0x36,
        CommandStatusPage0X47 = 0x47,
        ManufacturerIdentificationPage0X50 = 0x50,
        ProductInformationPage0X51 = 0x51,
    }
}
