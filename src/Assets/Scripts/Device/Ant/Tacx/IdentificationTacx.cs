/*
 * Maps a Tacx ModelIdentification to a display name. Any other manufacturer is logged as a warning
 * and gives null. A Tacx model number is cast to the local ModelNumber enum and matched against
 * the named trainers. Any unmatched number is passed to LogOnceUnknown and also gives null. The
 * hardware revision is not consulted.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.Tacx {
    public static class Identification {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public static string Model(this ModelIdentification value) {
            if (value.RawManufacturerId != ManufacturerId.tacx) {
                log.Warn($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            // The cast has no range check, so numbers without an enum member simply reach the
            // default case.
            var modelNumber = (ModelNumber) value.RawModelNumber;
            switch (modelNumber) {
                case ModelNumber.SatoriSmart:
                    return "Satori Smart";
                case ModelNumber.FlowSmart:
                    return "Flow Smart";
                case ModelNumber.VortexSmart:
                    return "Vortex Smart";
                case ModelNumber.BushidoSmart:
                    return "Bushido Smart";
                case ModelNumber.GeniusSmart:
                    return "Genius Smart";
                case ModelNumber.NeoSmart:
                    return "Neo Smart";
                case ModelNumber.Neo2Smart:
                    return "Neo 2 Smart";
                case ModelNumber.Neo2TSmart:
                    return "Neo 2T Smart";
                case ModelNumber.NeoSmartBike:
                    return "Neo Smart Bike";
                case ModelNumber.FluxSmart:
                    // This single model number stands for both variants, so the name lists both.
                    return "Flux Smart / Flux S Smart";
                case ModelNumber.Flux2Smart:
                    return "Flux 2 Smart";
                case ModelNumber.Magnum:
                    return "Magnum";
                case ModelNumber.HearRateBeltSmart:
                    return "HearRateBelt Smart";
                // Unknown numbers are reported and give null rather than a numeric fallback.
                default:
                    value.LogOnceUnknown("UnknownModelNumber");
                    return null;
            }
        }
    }
}
