/*
 * Builds the speed page class that matches the page number in byte 0, after ParsePageType has
 * masked off the top bit. Pages 0, 1 and 5 share CommonSpeedPageValue, pages 2, 3 and 4 each get
 * their own class, and any other number throws ArgumentOutOfRangeException.
 */
using System;

namespace Sydenor.Backend.Device.Ant.Speed
{
    public static class SpeedPageFactory
    {
        public static BaseSpeedPageValue ParsePage(byte[] data)
        {
            var pageType = BaseSpeedPageValue.ParsePageType(data[0]);

            switch (pageType)
            {
                case SpeedPage.DefaultDataPage0X00:
                case SpeedPage.CumulativeOperatingTime0X01:
                case SpeedPage.MotionAndSpeed0X05: return new CommonSpeedPageValue(data);
                case SpeedPage.ManufacturerInfo0X02: return new SpeedManufacturerPageValue(data);
                case SpeedPage.ProductInfo0X03: return new SpeedProductInfoPageValue(data);
                case SpeedPage.BatteryStatus0X04: return new SpeedBatteryPageValue(data);
                default: throw new ArgumentOutOfRangeException("page", $"Unknown page for {AntDeviceType.SpeedOnly}");
            }
        }
    }
}
