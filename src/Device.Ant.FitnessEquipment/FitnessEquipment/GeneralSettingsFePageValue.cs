namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// General settings page 0x11 (cycle length, incline, resistance level).
    /// </summary>
    public class GeneralSettingsFePageValue : FePageValue
    {
        public GeneralSettingsFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.GeneralSettingsPage0X11);
        }
    }
}
