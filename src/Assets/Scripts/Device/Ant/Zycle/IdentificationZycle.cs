/*
 * Maps a ModelIdentification from either the bkool or the versa_design manufacturer id to a
 * display name through one shared ModelNumber table. Other manufacturers are logged at error
 * level, where the sibling identifiers use a warning, and give null.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.Zycle {
    public static class Identification {

        private static readonly NLogger log = SydenorLogger.GetLogger();

        public static string Model(this ModelIdentification value) {
            // Both manufacturer ids are accepted and share the table below, so a model number
            // yields the same name for either.
            if (value.RawManufacturerId != ManufacturerId.bkool && value.RawManufacturerId != ManufacturerId.versa_design)
            {
                log.Error($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            // The raw number is cast without a range check, so values with no enum member reach
            // the default case.
            switch ((ModelNumber) value.RawModelNumber) {
                case ModelNumber.ZBike:
                    return "ZBike";
                case ModelNumber.ZPro:
                    return "ZPro";
                case ModelNumber.ZDrive:
                    return "ZDrive";
                case ModelNumber.ZDrivePlus:
                    return "ZDrive+";

                case ModelNumber.Classic1:
                    return "Classic 1";
                case ModelNumber.Classic2:
                    return "Classic 2";

                case ModelNumber.Go:
                    return "Go";
                case ModelNumber.Go2:
                    return "Go 2";

                case ModelNumber.Pro1:
                    return "Pro 1";
                case ModelNumber.Pro2:
                    return "Pro 2";
                case ModelNumber.Pro3:
                    return "Pro 3";

                case ModelNumber.Air:
                    return "Air";
                case ModelNumber.AirLite:
                    return "Air Lite";

                case ModelNumber.BikeV1:
                    return "Bike V1";
                case ModelNumber.BikeV2:
                    return "Bike V2";

                // Unlisted numbers are passed to LogOnceUnknown and give null.
                default:
                    value.LogOnceUnknown("UnknownModelNumber");
                    return null;
            }
        }
    }

}
