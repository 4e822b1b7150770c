/*
 * Extension that maps a ModelIdentification to a display model name, but only when the
 * manufacturer id matches the one this namespace handles; every other case returns null.
 */
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.StagesCycling
{
    public static class Identification
    {
        private static readonly AiUnity.NLog.Core.NLogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Known model numbers give fixed names; an unknown number is passed to LogOnceUnknown with
        /// a key and yields null, and any other manufacturer logs a warning on every call and
        /// yields null.
        /// </summary>
        public static string Model(this ModelIdentification value)
        {
            if (value.RawManufacturerId == ManufacturerId.stages_cycling)
            {
                switch ((ModelNumber)value.RawModelNumber)
                {
                    case ModelNumber.PowerMeter: return "Power Meter";
                    case ModelNumber.Sb20: return "SB20";
                    default:
                        value.LogOnceUnknown("UnknownStagesModelNumber");
                        return null;
                }
            }

            Log.Warn($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
            return null;
        }
    }
}
