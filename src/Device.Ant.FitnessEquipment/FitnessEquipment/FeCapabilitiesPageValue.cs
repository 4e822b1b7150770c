namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// FE capabilities page 0x36, byte 7: the training modes the trainer supports.
    /// </summary>
    public class FeCapabilitiesPageValue : FePageValue
    {
        public FeCapabilitiesFlags Capabilities { get; }

        public FeCapabilitiesPageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.FeCapabilitiesPage0X36);
            Capabilities = (FeCapabilitiesFlags) data[7];
        }
    }
}
