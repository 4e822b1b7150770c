/*
 * Serializable description of a sample source: its source type plus the device infos needed to
 * rebuild it through SampleSourceFactory.
 */
using Sydenor.Backend.Device.Extensions;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Device
{
    [Serializable]
    public class SourceDeviceData
    {
        public SourceDeviceType Type;
        public List<DeviceInfoData> Devices = new List<DeviceInfoData>();
        
        public static SourceDeviceData From(ISourceDevice source)
        {
            return new SourceDeviceData()
            {
                Devices = source.SourceDevicesData(),
                Type = source.Type
            };
        }
    }
}
