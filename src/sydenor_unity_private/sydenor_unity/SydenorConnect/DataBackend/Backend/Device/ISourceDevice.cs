using System.Collections.Generic;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Source of samples made of one or more single devices.
    /// </summary>
    public interface ISourceDevice
    {
        SourceDeviceType Type { get; }

        IEnumerable<BaseDevice> SourceDevices { get; }

        DeviceSourceType SupportedSourceTypes { get; }
    }
}
