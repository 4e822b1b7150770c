namespace Sydenor.Backend.Device.Ant.HeartRate
{
    /// <summary>
    /// ANT+ Heart Rate data pages (page number without the page change toggle bit).
    /// </summary>
    public enum HeartRatePage : byte
    {
        ManufacturerInfo0X02 = 0x02,
        ProductInfo0X03 = 0x03,
        BatteryStatus0X07 = 0x07,
    }
}
