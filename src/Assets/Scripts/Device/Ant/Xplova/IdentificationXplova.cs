/*
 * Names every Xplova identification "Noza S" regardless of model number, while still passing it to
 * LogOnceUnknown. Other manufacturers get a warning and null.
 */
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.Xplova {
    public static class Identification {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        public static string Model(this ModelIdentification value) {
            if (value.RawManufacturerId != ManufacturerId.xplova) {
                log.Warn($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            value.LogOnceUnknown("UnknownXplovaModelNumber");
            return "Noza S";
        }
    }
}
