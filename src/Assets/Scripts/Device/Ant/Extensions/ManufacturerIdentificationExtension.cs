/*
 * Turns the raw ids of a ModelIdentification into display strings. Manufacturer names come from
 * the ManufacturerId member names, models are resolved by dispatching on the manufacturer to
 * per-manufacturer Identification classes, and the hardware revision is the raw number except for
 * wattbike. Unknown manufacturers give null instead of throwing.
 */
using System;
using System.Globalization;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Logging;

namespace Sydenor.Backend.Device.Ant.Extensions {
    /// <summary>
    /// Human readable manufacturer, model and hardware revision of <see cref="ModelIdentification"/>,
    /// models are resolved by the manufacturers' own Identification classes.
    /// </summary>
    public static class ManufacturerIdentificationExtension {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public static string ManufacturerToString(this ManufacturerId manufacturerId) {
            // Numbers without a ManufacturerId member give null.
            if (!Enum.IsDefined(typeof(ManufacturerId), manufacturerId)) {
                return null;
            }

            // Underscores are trimmed at the ends before the rest become spaces, so stages_cycling
            // becomes "stages cycling" and then "Stages Cycling".
            var name = manufacturerId.ToString().Trim('_').Replace('_', ' ');
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(name);
        }

        public static string Manufacturer(this ModelIdentification value) {
            return value.RawManufacturerId.ManufacturerToString();
        }

        public static string Model(this ModelIdentification value) {
            switch (value.RawManufacturerId) {
                case ManufacturerId.allaria_fitness:
                    return Allaria.Identification.Model(value);
                case ManufacturerId.tacx:
                    return Tacx.Identification.Model(value);
                case ManufacturerId.wattbike:
                    return Wattbike.Identification.Model(value);
                case ManufacturerId.xplova:
                    return Xplova.Identification.Model(value);
                case ManufacturerId.bkool:
                // Both ids share one model resolver.
                case ManufacturerId.versa_design:
                    return Zycle.Identification.Model(value);
                case ManufacturerId.saris:
                    return Saris.Identification.Model(value);
                case ManufacturerId._4iiiis:
                    return Iiii.Identification.Model(value);
                case ManufacturerId.stages_cycling:
                    return StagesCycling.Identification.Model(value);
                default:
                    return null;
            }
        }

        public static string HwRevision(this ModelIdentification value) {
            switch (value.RawManufacturerId) {
                case ManufacturerId.wattbike:
                    return Wattbike.Identification.HwRevision(value);
                default:
                    // Other manufacturers show the raw revision number as is.
                    return value.RawHwRevision.ToString();
            }
        }

        /// <summary>
        /// Warn once per application about an identification the manufacturer's Identification does not know.
        /// </summary>
        public static void LogOnceUnknown(this ModelIdentification value, string reason) {
            // Keyed by the reason and all three raw ids; OncePerApp yields null once that key was
            // logged, so the conditional call skips the warning.
            log.OncePerApp(reason, value.RawManufacturerId, value.RawModelNumber, value.RawHwRevision)?.Warn($"{reason}: {value}");
        }
    }
}
