/*
 * Turns a ModelIdentification into a display model name for Saris hardware by switching on the raw
 * model number. An unlisted model number is logged once through LogOnceUnknown and yields null.
 * Being called for another manufacturer logs a warning on every call and also yields null.
 */
using System;
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.Saris
{
    public static class Identification
    {
        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();

        public static String Model(this ModelIdentification value)
        {
            if (value.RawManufacturerId == ManufacturerId.saris)
            {
                // The raw number is cast to the local ModelNumber enum so that each named case
                // returns its fixed text.
                switch ((ModelNumber) value.RawModelNumber)
                {
                    case ModelNumber.HammerH1H2:
                        return "Hammer H1/H2";
                    case ModelNumber.HammerH3:
                        return "Hammer H3";
                    case ModelNumber.Magnus:
                        return "Magnus";
                    case ModelNumber.MagnusM2:
                        return "Magnus M2";
                    default:
                        ManufacturerIdentificationExtension.LogOnceUnknown(value, "UnknownModelNumber");
                        return null;
                }
            }

            log.Warn($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
            return null;
        }
    }
}
