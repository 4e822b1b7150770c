/*
 * Chooses the page class from the masked number in byte 0. The default, cumulative operating time
 * and motion pages share the common layout, while the manufacturer, product and battery pages get
 * dedicated classes. Any other number throws ArgumentOutOfRangeException.
 */
using System;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public static class CadencePageFactory
    {
        public static BaseCadencePageValue ParsePage(byte[] data)
        {
            var pageType = BaseCadencePageValue.ParsePageType(data[0]);

            switch (pageType)
            {
                case CadencePage.DefaultDataPage0X00:
                case CadencePage.CumulativeOperatingTime0X01:
                case CadencePage.MotionAndCadence0X05: return new CommonCadencePageValue(data);
                case CadencePage.ManufacturerInfo0X02: return new CadenceManufacturerPageValue(data);
                case CadencePage.ProductInfo0X03: return new CadenceProductInfoPageValue(data);
                case CadencePage.BatteryStatus0X04: return new CadenceBatteryPageValue(data);
                default: throw new ArgumentOutOfRangeException("page", $"Unknown page for {AntDeviceType.CadenceOnly}");
            }
        }
    }
}
