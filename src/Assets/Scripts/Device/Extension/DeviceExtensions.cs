/*
 * Extension helpers for devices and measured attributes: a readable dump of a device's current
 * samples, a fallback value for each attribute, and a sort key for attributes.
 */
using System;
using System.Linq;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Device.Extensions
{
    public static class DeviceExtensions
    {
        public static string SamplesToString(this BaseDevice device)
        {
            // Produces "Type: Value" pairs joined by commas, for example "Power: 200, Cadence:
            // 90".
            return string.Join(", ", device.CurrentValues.Select(x => $"{x.Type.ToString()}: {x.Value}"));
        }
        
        /// <summary>
        /// PowerBalance falls back to 50 and the other four listed attributes to 0. Any other
        /// attribute throws ArgumentOutOfRangeException, so callers may pass only these five.
        /// </summary>
        public static double DefaultValue(this SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Power:
                case SydenorAttribute.Cadence:
                case SydenorAttribute.HeartRate:
                case SydenorAttribute.Speed:
                    return 0;
                case SydenorAttribute.PowerBalance:
                    return 50;
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }
        
        /// <summary>
        /// Lower numbers sort first, in the order Power, Cadence, HeartRate, PowerBalance, Speed;
        /// any unlisted attribute gets 100 and sorts after them.
        /// </summary>
        public static int Order(this SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Power:
                    return 10;
                case SydenorAttribute.Cadence:
                    return 20;
                case SydenorAttribute.HeartRate:
                    return 30;
                case SydenorAttribute.PowerBalance:
                    return 40;
                case SydenorAttribute.Speed:
                    return 50;
                default:
                    return 100;
            }
        }
    }


}
