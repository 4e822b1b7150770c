/*
 * Tracks heart rate from any heart rate page and gathers identity data. The first manufacturer
 * page and the first product page fill the serial number and software revision. Once both have
 * arrived, the model identification is set. Battery pages update the battery level each time one
 * arrives.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.HwInterface;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class HeartRateDevice : AntDevice
    {
        /// <summary>
        /// Each keeps the first page of its kind and later copies are ignored, so UpdateDeviceInfo
        /// runs at most once per page kind.
        /// </summary>
        private HeartRateManufacturerPageValue manufacturerPageValue;
        private HeartRateProductInfoPageValue productInfoPageValue;

        public double HeartRate { get; private set; }

        #region LifeCycle

        public HeartRateDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger = null) :
            base(info, settings, hwInterface, messenger)
        { }

        #endregion

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            // Pages of other device types are ignored.
            if (!(pageValue is BaseHeartRatePageValue heartRatePageValue))
            {
                return;
            }

            // A computed heart rate of 0 means invalid, so the last valid value is kept.
            if (heartRatePageValue.HeartRate > 0)
            {
                HeartRate = heartRatePageValue.HeartRate;
                RecordValue(SydenorAttribute.HeartRate, HeartRate);
            }

            switch (heartRatePageValue)
            {
                case HeartRateManufacturerPageValue manufacturerValue:
                    if (manufacturerPageValue == null)
                    {
                        manufacturerPageValue = manufacturerValue;
                        UpdateDeviceInfo();
                    }

                    break;
                case HeartRateProductInfoPageValue productInfoValue:
                    if (productInfoPageValue == null)
                    {
                        productInfoPageValue = productInfoValue;
                        UpdateDeviceInfo();
                    }

                    break;
                case HeartRateBatteryPageValue batteryValue:
                    // Assigned even when null, so an invalid battery byte clears a previously
                    // known level.
                    DeviceHwData.Battery = batteryValue.BatteryLevel;
                    break;
            }
        }

        private void UpdateDeviceInfo()
        {
            if (manufacturerPageValue != null)
            {
                // The page carries the upper 16 bits of the serial and the channel's device number
                // supplies the lower 16. For example, 0x0001 and device number 0x2345 give
                // 0x12345, which is 74565.
                DeviceHwData.Serial = (((uint) manufacturerPageValue.SerialNumber << 16) | ChannelId.DeviceNumber).ToString();
            }

            if (productInfoPageValue != null)
            {
                DeviceHwData.SwRevision = productInfoPageValue.ProductInfo.SwNumber.ToString();
            }

            // Identification needs both pages, so whichever of them arrives second triggers it.
            if (manufacturerPageValue != null && productInfoPageValue != null)
            {
                SetIdentification(new ModelIdentification
                {
                    RawManufacturerId = manufacturerPageValue.RawManufacturerId,
                    RawModelNumber = productInfoPageValue.ProductInfo.ModelNumber,
                    RawHwRevision = productInfoPageValue.ProductInfo.HwNumber
                });
            }
        }
    }
}
