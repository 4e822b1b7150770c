namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance
{
    /// <summary>
    /// ANT+ Stride Based Speed and Distance Monitor data pages.
    /// </summary>
    public enum SdmPage : byte
    {
        MainDataPage0X01 = 0x01,
        BaseTemplate0X02 = 0x02,
        Calories0X03 = 0x03,
        Capabilities0X16 = 0x16,
        ManufacturerIdentification0X50 = 0x50,
        ProductInformation0X51 = 0x51,
    }
}
