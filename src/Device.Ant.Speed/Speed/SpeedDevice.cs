/*
 * Drives a speed-only sensor by routing each decoded page by type: revolution pages become a speed
 * value, identification pages fill the hardware data and device info, and battery pages set the
 * battery level. The constructor queues requests for the manufacturer and product pages, each with
 * a retry count of five, a check that the page has been stored and a failure callback that only
 * logs in debug mode. Speed is the wheel revolution rate times the configured wheel circumference.
 * Device info is rebuilt whenever either identification page arrives, in whichever order they
 * come.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public class SpeedDevice : AntDevice
    {
        private static readonly AiUnity.NLog.Core.NLogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Retry count passed to both page request wrappers.
        /// </summary>
        private const int RequestPageRetries = 5;

        private SpeedManufacturerPageValue manufacturerInfoPageValue;
        private SpeedProductInfoPageValue productInfoPageValue;

        /// <summary>
        /// Debug logging needs both the logger's debug level and one of the two adapter debug
        /// switches in the app config.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        /// <summary>
        /// Accumulates wheel revolution events across pages; its Value can be NaN, in which case
        /// ProcessPageValue skips the speed update.
        /// </summary>
        private readonly Frequency speedFrequency = new Frequency(65535, 65535, 1024);

        /// <summary>
        /// Keeps its previous value whenever the revolution rate comes back NaN.
        /// </summary>
        public double Speed { get; private set; }

        #region LifeCycle

        public SpeedDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface,
            IEventAggregator messenger = null) : base(info, settings, hwInterface, messenger)
        {
            // The first lambda reports whether ProcessPageValue has already stored a manufacturer
            // page; the second only writes a debug log.
            AddPageRequestCommand(new RequestPageCommandWrapper(this,
                CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(SpeedPage.ManufacturerInfo0X02)),
                () => { return manufacturerInfoPageValue != null; },
                () =>
                {
                    if (Debug)
                    {
                        Log.Debug($"Unable to request page: {SpeedPage.ManufacturerInfo0X02} on device {ChannelId}");
                    }
                }, retriesCount: RequestPageRetries)
            );
            // Same pattern for the product page, checked against productInfoPageValue.
            AddPageRequestCommand(new RequestPageCommandWrapper(this,
                CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(SpeedPage.ProductInfo0X03)),
                () => { return productInfoPageValue != null; },
                () =>
                {
                    if (Debug)
                    {
                        Log.Debug($"Unable to request page: {SpeedPage.ProductInfo0X03} on device {ChannelId}");
                    }
                }, retriesCount: RequestPageRetries)
            );
        }

        #endregion

        /// <summary>
        /// Any page value that matches none of the cases is dropped without effect, and
        /// base.ProcessPageValue is not called.
        /// </summary>
        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                // Pages 0, 1 and 5 all arrive as CommonSpeedPageValue, so each of them feeds the
                // same revolution tracker.
                case CommonSpeedPageValue speedPageValue:
                    speedFrequency.AddNew(speedPageValue.SpeedRevolution);
                    var speedRevs = speedFrequency.Value;
                    if (!double.IsNaN(speedRevs))
                    {
                        // Example: a rate of 5 with a wheel circumference of 2.1 gives a Speed of
                        // 10.5, in whatever units the rate and the setting use.
                        Speed = speedRevs * Settings.WheelCircumference;
                        RecordValue(SydenorAttribute.Speed, Speed);
                    }
                    break;
                case SpeedManufacturerPageValue manufacturerPageValue:
                    manufacturerInfoPageValue = manufacturerPageValue;
                    // Called after either identification page, so the info holds whatever has
                    // arrived so far.
                    UpdateDeviceInfo();
                    break;
                case SpeedProductInfoPageValue productInfoPageValue:
                    // The pattern variable shadows the field, hence the this. on the assignment.
                    this.productInfoPageValue = productInfoPageValue;
                    UpdateDeviceInfo();
                    break;
                case SpeedBatteryPageValue batteryPageValue:
                    // Only BatteryLevel is copied into the hardware data.
                    DeviceHwData.Battery = batteryPageValue.BatteryStatus.BatteryLevel;
                    break;
            }
        }

        /// <summary>
        /// With the manufacturer page present, it sets the manufacturer and serial, resolves the
        /// model and revisions through ModelIdentification once the product page is there too, and
        /// rebuilds DeviceInfo; with only the product page, it stores the raw numbers as text and
        /// leaves DeviceInfo unchanged.
        /// </summary>
        private void UpdateDeviceInfo()
        {
            if (manufacturerInfoPageValue != null)
            {
                DeviceHwData.Manufacturer = manufacturerInfoPageValue.Manufacturer;
                // Serials of 0 and 0xFFFF are skipped, which leaves any earlier serial in place.
                if (manufacturerInfoPageValue.SerialNumber != 0 && manufacturerInfoPageValue.SerialNumber != ushort.MaxValue)
                {
                    // Puts the page serial in the high 16 bits and ORs the channel's device number
                    // into the low bits, e.g. serial 0x0012 with device number 0x3456 gives
                    // 0x00123456, stored as "1193046".
                    DeviceHwData.Serial = (((uint) manufacturerInfoPageValue.SerialNumber << 16) | ChannelId.DeviceNumber).ToString();
                }

                if (productInfoPageValue != null)
                {
                    var identification = new ModelIdentification
                    {
                        RawManufacturerId = manufacturerInfoPageValue.RawManufacturerId,
                        RawModelNumber = productInfoPageValue.ProductInfo.ModelNumber,
                        RawHwRevision = productInfoPageValue.ProductInfo.HwNumber
                    };
                    DeviceHwData.Model = identification.Model();
                    DeviceHwData.HwRevision = identification.HwRevision();
                    DeviceHwData.SwRevision = productInfoPageValue.ProductInfo.SwNumber.ToString();
                }

                // Copies the interface, attributes and source types from the current info, so only
                // the name and manufacturer change; the name uses Model, which may not be set yet
                // if only the manufacturer page has arrived.
                DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
                    .Name(AntDeviceInfoHelper.ComposeName(DeviceHwData.Model, DeviceHwData.Manufacturer, ChannelId.DeviceNumber))
                    .Manufacturer(DeviceHwData.Manufacturer)
                    .AddAttributes(DeviceInfo.SupportedAttributes)
                    .AddSourceTypes(DeviceInfo.SupportedSourceTypes)
                    .Build();
            }
            else if (productInfoPageValue != null)
            {
                // Without a manufacturer page there is no ModelIdentification, so the raw product
                // numbers are stored as plain text.
                DeviceHwData.Model = productInfoPageValue.ProductInfo.ModelNumber.ToString();
                DeviceHwData.HwRevision = productInfoPageValue.ProductInfo.HwNumber.ToString();
                DeviceHwData.SwRevision = productInfoPageValue.ProductInfo.SwNumber.ToString();
            }
        }
    }
}
