namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Crank torque page 0x12, the event count counts crank revolutions.
    /// </summary>
    public class CrankTorqueMainDataPageValue : BaseTorqueMainDataPageValue
    {
        public CrankTorqueMainDataPageValue(byte[] data) : base(data)
        {
            CheckPage(BikePowerPage.CrankTorque0x12);
        }
    }
}
