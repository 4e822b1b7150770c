using System;
using System.Collections.Generic;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Ble
{
    public static partial class BleApiPriorities
    {
        /// <summary>
        /// Priorities from a setting: service names (see <see cref="FromName"/>) separated by commas,
        /// the defaults of the source type when none is valid.
        /// </summary>
        private static Guid[] FromConfig(string config, DeviceSourceType type)
        {
            var priorities = new List<Guid>();
            foreach (var name in config.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var service = FromName(name);
                if (service == null)
                {
                    log.Warn($"Unknown BLE service '{name.Trim()}' in {type} priorities");
                    continue;
                }

                if (!priorities.Contains(service.Value))
                {
                    priorities.Add(service.Value);
                }
            }

            if (priorities.Count == 0)
            {
                log.Warn($"No valid BLE service in {type} priorities '{config}', using defaults");
                return GetDefaultPrioritiesForType(type);
            }

            return priorities.ToArray();
        }
    }
}
