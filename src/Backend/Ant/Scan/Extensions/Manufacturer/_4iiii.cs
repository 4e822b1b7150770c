/*
 * Returns a display model name for 4iiii hardware; model number 9 is the only one named. Other
 * model numbers are logged once and yield null. A wrong manufacturer is warned about and yields
 * null. Unlike the Saris version, this is a plain static method, not an extension.
 */
using System;
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.Iiii
{
    public static class Identification
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        public static String Model(ModelIdentification value)
        {
            if (value.RawManufacturerId == ManufacturerId._4iiiis)
            {
                if (value.RawModelNumber == 9)
                {
                    return "Fliiiight Smart Trainer";
                }

                ManufacturerIdentificationExtension.LogOnceUnknown(value, "UnknownModelNumber");
                return null;
            }

            log.Warn($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
            return null;
        }
    }
}
