/*
 * Gives Wattbike display strings from a ModelIdentification: a model name and a hardware revision
 * label. Both reject other manufacturers with a warning and null, and both recognise only model
 * number 26.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.Wattbike {
    public static class Identification {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public static string HwRevision(this ModelIdentification value) {
            if (value.RawManufacturerId != ManufacturerId.wattbike)
            {
                log.Warn($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            if (value.RawModelNumber == 26) {
                // Revisions are decoded only for model 26. Another model or an unlisted revision
                // is reported as unknown, and the raw revision is returned as text, so revision 7
                // gives "7".
                switch ((Wattbike.HwRevision) value.RawHwRevision) {
                    case Wattbike.HwRevision.AtomR1_2017:
                        return "1 (2017)";
                    case Wattbike.HwRevision.AtomR2_2020:
                        return "2 (2020)";
                }
            }

            value.LogOnceUnknown("UnknownHwRevision");
            return value.RawHwRevision.ToString();
        }

        /// <summary>
        /// Identify (Get) human readable model name
        /// </summary>
        /// <param name="value"><see cref="ModelIdentification"/></param>
        /// <returns></returns>
        public static string Model(this ModelIdentification value) {
            if (value.RawManufacturerId != ManufacturerId.wattbike) {
                log.Warn($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            if (value.RawModelNumber == 26) {
                return "Atom";
            }

            // Unlike HwRevision, an unknown model gives null rather than the raw number.
            value.LogOnceUnknown("UnknownModelNumber");
            return null;
        }
    }
}
