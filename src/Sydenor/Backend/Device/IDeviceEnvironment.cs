using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Global device environment parameters (rider, bike and road) used by device adapters and devices.
    /// </summary>
    public interface IDeviceEnvironment
    {
        SportProfile SportProfile { get; }

        double UserWeight { get; }

        double BikeWeight { get; }

        double TotalWeight { get; }

        double WheelCircumference { get; }

        double RollingResistanceCoefficient { get; }

        double WindSpeed { get; }
    }
}
