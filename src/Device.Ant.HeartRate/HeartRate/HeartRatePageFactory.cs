namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public static class HeartRatePageFactory
    {
        /// <summary>
        /// All heart rate pages carry the heart rate (bytes 4-7), pages without own meaning for us
        /// (and pages of legacy sensors) are read as <see cref="CommonHeartRatePageValue"/>.
        /// </summary>
        public static BaseHeartRatePageValue ParsePage(byte[] data)
        {
            var pageType = BaseHeartRatePageValue.ParsePageType(data[0]);

            switch (pageType)
            {
                case HeartRatePage.ManufacturerInfo0X02: return new HeartRateManufacturerPageValue(data);
                case HeartRatePage.ProductInfo0X03: return new HeartRateProductInfoPageValue(data);
                case HeartRatePage.BatteryStatus0X07: return new HeartRateBatteryPageValue(data);
                default: return new CommonHeartRatePageValue(data);
            }
        }
    }
}
