/*
 * Handles a stride speed-and-distance sensor: main pages update speed, supplementary pages update
 * speed, cadence, sensor location and battery, and identification pages go to the base class. The
 * constructor queues a request for the capabilities page, and the device counts as connected only
 * after that page is read or the request gives up. Reading capabilities rebuilds DeviceInfo
 * without the attributes and source types whose capability flag is clear.
 */
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance
{
    public class SdmDevice : AntDevice
    {
        private static readonly AiUnity.NLog.Core.NLogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Set once a capabilities page arrives; it is also the completion check for the page
        /// request.
        /// </summary>
        private bool capabilitiesRead;
        /// <summary>
        /// Set when the capabilities request gives up, so the device can still count as connected
        /// with all fields treated as supported.
        /// </summary>
        private bool capabilitiesPageIgnored;

        /// <summary>
        /// Converts the raw cadence from supplementary pages into the recorded cadence; each device
        /// has its own instance.
        /// </summary>
        private readonly RunningCadenceHelper cadenceHelper;

        public double Cadence { get; private set; }
        public double Speed { get; private set; }

        public SdmDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger = null) : 
            base(info, settings, hwInterface, messenger)
        {
            cadenceHelper = new RunningCadenceHelper();
            // The first lambda checks capabilitiesRead; the second logs and sets
            // capabilitiesPageIgnored so that CheckConnectedState can pass without the page.
            AddPageRequestCommand(new RequestPageCommandWrapper(
                this, CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(SdmPage.Capabilities0X16)), 
                () =>
                {
                    return capabilitiesRead;
                }, 
                () => 
                {
                    Log.Debug($"Unable to request page {SdmPage.Capabilities0X16} on {ChannelId}, all fields should be supported");
                    capabilitiesPageIgnored = true;
                }, 6, false)
            );
        }

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                case SdmMainDataPageValue mainData:
                    Speed = mainData.Speed;
                    RecordValue(SydenorAttribute.Speed, Speed);
                    break;
                case SdmBaseSupplementaryPageValue supplementaryData:
                    ProcessBaseSupplementaryPageValue(supplementaryData);
                    break;
                // Common identification pages are left to the base class handling.
                case ManufacturerIdentificationPageValue _:
                case ProductInformationPageValue _:
                    base.ProcessPageValue(pageValue);
                    break;
                case SdmCapabilitiesPageValue capabilitiesPage:
                    ProcessCapabilitiesPageValue(capabilitiesPage);
                    break;
            }
        }

        /// <summary>
        /// Without the capabilities condition, the device could report connected before
        /// capabilities have trimmed DeviceInfo.
        /// </summary>
        protected override bool CheckConnectedState()
        {
            return base.CheckConnectedState() && (capabilitiesRead || capabilitiesPageIgnored);
        }

        private void ProcessBaseSupplementaryPageValue(SdmBaseSupplementaryPageValue pageValue)
        {
            // Supplementary pages also carry speed, so Speed is recorded from both page kinds.
            Speed = pageValue.Speed;
            RecordValue(SydenorAttribute.Speed, Speed);

            Cadence = cadenceHelper.GetCadence(pageValue.Cadence);
            RecordValue(SydenorAttribute.Cadence, Cadence);

            // Location and battery are overwritten on each supplementary page.
            DeviceHwData.Location = SdmStatusEnumToString.ToString(pageValue.SensorLocation);
            DeviceHwData.Battery = pageValue.BatteryLevel;
        }

        /// <summary>
        /// Starts from the current attributes and source types and drops the cadence or speed ones
        /// whose flag is clear; e.g. flags with only Speed set remove Cadence and RunningCadence.
        /// Later pages still record both values; only DeviceInfo changes.
        /// </summary>
        private void ProcessCapabilitiesPageValue(SdmCapabilitiesPageValue sdmCapabilitiesPageValue)
        {
            capabilitiesRead = true;

            var supportedAttributes = DeviceInfo.SupportedAttributes.ToList();
            var deviceInfoBuilder = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
                .Name(DeviceInfo.Name)
                .Manufacturer(DeviceInfo.Manufacturer)
                .AddSourceTypes(DeviceInfo.SupportedSourceTypes);

            if (!sdmCapabilitiesPageValue.Capabilities.HasFlag(SdmCapabilitiesFlags.Cadence))
            {
                supportedAttributes.Remove(SydenorAttribute.Cadence);
                deviceInfoBuilder.RemoveSourceTypes(Sydenor.UI.Device.DeviceSourceType.RunningCadence);
            }
            if (!sdmCapabilitiesPageValue.Capabilities.HasFlag(SdmCapabilitiesFlags.Speed))
            {
                supportedAttributes.Remove(SydenorAttribute.Speed);
                deviceInfoBuilder.RemoveSourceTypes(Sydenor.UI.Device.DeviceSourceType.RunningSpeed);
            }

            // Attributes are added after the removals because the builder started without them.
            DeviceInfo = deviceInfoBuilder.AddAttributes(supportedAttributes).Build();
        }
    }
}
