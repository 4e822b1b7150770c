/*
 * Turns the raw manufacturer, model number and hardware revision of a ModelIdentification into a
 * display name for Allaria Fitness devices. Model first rejects any other manufacturer with a
 * warning and null. It then switches on the model number, and for some models the hardware
 * revision picks the name. Any combination that falls through is passed to LogOnceUnknown and
 * yields null.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.Allaria {
    public static class Identification {

        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Identify (Get) human readable model name
        /// </summary>
        /// <param name="value"><see cref="ModelIdentification"/></param>
        /// <returns></returns>
        public static string Model(this ModelIdentification value) {
            if (value.RawManufacturerId != ManufacturerId.allaria_fitness) {
                log.Warn($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            // The raw number is cast without a range check, so a value with no matching enum
            // member reaches no case and falls to the unknown path.
            var modelNumber = (ModelNumber)value.RawModelNumber;
            switch (modelNumber)
            {
                case ModelNumber.TickrRun:
                    return "Tickr Run";

                case ModelNumber.Kickr :
                case ModelNumber.KickrBike:
                    // Kickr and KickrBike share one revision table. An unlisted revision breaks
                    // out of the outer switch to the unknown path instead of returning.
                    var kickrHwRevision = (KickrRevision) value.RawHwRevision;
                    switch (kickrHwRevision) {
                        case KickrRevision.Kickr14:
                            return "Kickr 14";
                        case KickrRevision.Kickr16:
                            return "Kickr 16";
                        case KickrRevision.Kickr17:
                            return "Kickr 17";
                        case KickrRevision.Kickr18:
                            return "Kickr 18";
                    }

                    break;

                case ModelNumber.Snap:
                    // Two pairs of revisions each collapse to one generation name.
                    var snapHwRevision = (SnapRevision) value.RawHwRevision;
                    switch (snapHwRevision) {
                        case SnapRevision.SnapEarly:
                        case SnapRevision.SnapLate:
                            return "Snap 1st Generation";

                        case SnapRevision.KickrSnap14:
                        case SnapRevision.KickrSnap2Plus:
                            return "Snap 2nd Generation";
                    }

                    break;

                case ModelNumber.Core:
                    // Core is named only for hardware revision 1. Any other revision goes to the
                    // unknown path.
                    if (value.RawHwRevision == 1) {
                        return "Core";
                    }

                    break;
            }

            value.LogOnceUnknown("UnknownModelNumber");
            return null;
        }

    }

}
