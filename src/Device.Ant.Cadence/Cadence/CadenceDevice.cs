/*
 * Turns parsed ANT cadence pages into a cadence in rpm and device identity data. The constructor
 * registers requests for the manufacturer and product pages. Each request is retried up to five
 * times and counts as done once the matching page is stored; failures are logged only when
 * debugging is on. ProcessPageValue dispatches by page type. Data pages feed a rolling revolution
 * frequency, info pages are cached and merged by UpdateDeviceInfo, and battery pages set the
 * battery level.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public class CadenceDevice : AntDevice
    {
        private static readonly AiUnity.NLog.Core.NLogger Log = SydenorLogger.GetLogger();
        private const int RequestPageRetries = 5;

        private CadenceManufacturerPageValue manufacturerInfoPageValue;
        private CadenceProductInfoPageValue productInfoPageValue;

        /// <summary>
        /// Debug logging needs the logger's debug level plus either of the two adapter debug flags.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        /// <summary>
        /// Its value is multiplied by 60 to give rpm, so it is revolutions per second; it is NaN
        /// when no rate can be derived.
        /// </summary>
        private readonly Frequency cadenceFrequency = new Frequency(65535, 65535, 1024);

        public double Cadence { get; private set; }

        #region LifeCycle

        public CadenceDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface,
            IEventAggregator messenger = null) : base(info, settings, hwInterface, messenger)
        {
            AddPageRequestCommand(new RequestPageCommandWrapper(this,
                CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(CadencePage.ManufacturerInfo0X02)),
                () => manufacturerInfoPageValue != null,
                () =>
                {
                    if (Debug)
                    {
                        Log.Debug($"Unable to request page: {CadencePage.ManufacturerInfo0X02} on device {ChannelId}");
                    }
                }, retriesCount: RequestPageRetries)
            );
            AddPageRequestCommand(new RequestPageCommandWrapper(this,
                CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(CadencePage.ProductInfo0X03)),
                () => productInfoPageValue != null,
                () =>
                {
                    if (Debug)
                    {
                        Log.Debug($"Unable to request page: {CadencePage.ProductInfo0X03} on device {ChannelId}");
                    }
                }, retriesCount: RequestPageRetries)
            );
        }

        #endregion

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                case CommonCadencePageValue cadencePageValue:
                    cadenceFrequency.AddNew(cadencePageValue.CadenceRevolution);
                    var cadenceRevs = cadenceFrequency.Value;
                    // On NaN the previous Cadence is kept and nothing is recorded.
                    if (!double.IsNaN(cadenceRevs))
                    {
                        Cadence = cadenceRevs * 60d;
                        RecordValue(SydenorAttribute.Cadence, Cadence);
                    }
                    break;
                case CadenceManufacturerPageValue manufacturerPageValue:
                    manufacturerInfoPageValue = manufacturerPageValue;
                    UpdateDeviceInfo();
                    break;
                case CadenceProductInfoPageValue productPageValue:
                    productInfoPageValue = productPageValue;
                    UpdateDeviceInfo();
                    break;
                case CadenceBatteryPageValue batteryPageValue:
                    // BatteryLevel is null for status values outside 1-5, which includes the
                    // invalid status 7.
                    DeviceHwData.Battery = batteryPageValue.BatteryStatus.BatteryLevel;
                    break;
            }
        }

        private void UpdateDeviceInfo()
        {
            if (manufacturerInfoPageValue != null)
            {
                // The 16-bit serial number is shifted above the device number. For example, serial
                // 0x0001 with device number 0x1234 gives 0x11234, which is 70196.
                DeviceHwData.Serial = (((uint) manufacturerInfoPageValue.SerialNumber << 16) | ChannelId.DeviceNumber).ToString();
            }

            if (productInfoPageValue != null)
            {
                DeviceHwData.SwRevision = productInfoPageValue.ProductInfo.SwNumber.ToString();
            }

            // Identification needs both pages, so it is set by whichever of the two pages arrives
            // second.
            if (manufacturerInfoPageValue != null && productInfoPageValue != null)
            {
                SetIdentification(new ModelIdentification
                {
                    RawManufacturerId = manufacturerInfoPageValue.RawManufacturerId,
                    RawModelNumber = productInfoPageValue.ProductInfo.ModelNumber,
                    RawHwRevision = productInfoPageValue.ProductInfo.HwNumber
                });
            }
        }
    }
}
