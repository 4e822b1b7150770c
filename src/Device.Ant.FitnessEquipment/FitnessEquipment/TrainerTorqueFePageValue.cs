namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// Specific trainer torque data page 0x1A.
    /// </summary>
    public class TrainerTorqueFePageValue : FePageValue
    {
        public TrainerTorqueFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.TrainerTorqueDataPage0X1A);
        }
    }
}
