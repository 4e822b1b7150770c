namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Wheel torque page 0x11, the event count counts wheel revolutions.
    /// </summary>
    public class WheelTorqueMainDataPageValue : BaseTorqueMainDataPageValue
    {
        public WheelTorqueMainDataPageValue(byte[] data) : base(data)
        {
            CheckPage(BikePowerPage.WheelTorque0x11);
        }
    }
}
