/*
 * Builds ANT DeviceInfo records from scanned channel data and composes fallback display names.
 */
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.Scan;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant {
    public static class AntDeviceInfoHelper {

        private static bool Debug => AntDeviceInfoHelper.log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        public static DeviceInfo CreateFromAdvInfo(AntChannelInfo advInfo)
        {
            // The manufacturer prefers the name derived from the model identification. It falls
            // back to the plain manufacturer code when there is no identification or that lookup
            // yields null.
            var builder = new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.ANT, advInfo.ChannelId)
                               .Name(advInfo.Name)
                               .Manufacturer(advInfo.ModelIdentification?.Manufacturer() ?? advInfo.Manufacturer?.ManufacturerToString())
                               .AddAttributes(advInfo.SupportedAttributes)
                               .AddSourceTypes(advInfo.SupportedDeviceSourceTypes);

            if (AntDeviceInfoHelper.Debug)
            {
                AntDeviceInfoHelper.log.Debug($"DeviceInfo CreateFromAdvInfo {advInfo.ChannelId}, {advInfo}" +
                                             $"\n => Supported: {advInfo.SupportedDeviceSourceTypes}, {string.Join(",", advInfo.SupportedAttributes)}");
            }

            return builder.Build();
        }

        public static string ComposeName(string model, string manufacturer, ushort deviceNumber)
        {
            // A model that parses as an integer is treated as having no readable name and is
            // dropped, so the name falls back to the manufacturer.
            if (int.TryParse(model, out var _))
            {
                model = null;
            }

            // Example: with device number 12345, model null and an empty manufacturer give "ANT -
            // 12345", while model "Core" gives "Core - 12345".
            return (model ?? (string.IsNullOrEmpty(manufacturer) ? "ANT" : manufacturer)) + $" - {deviceNumber}";
        }

        private static readonly NLogger log = SydenorLogger.GetLogger();
    }
}
