/*
 * Picks the stride sensor's page class from the page number in byte 0. Pages 2 and 3 share one
 * supplementary class, manufacturer and product pages go to the common ANT+ parser, and any other
 * number throws ArgumentOutOfRangeException.
 */
using System;

namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance
{
    public static class SdmPageFactory
    {
        public static BasePageValue ParsePage(byte[] data)
        {
            var pageType = SdmBasePageValue.ParsePageType(data[0]);

            switch (pageType)
            {
                case SdmPage.MainDataPage0X01: return new SdmMainDataPageValue(data);
                case SdmPage.BaseTemplate0X02:
                case SdmPage.Calories0X03: return new SdmBaseSupplementaryPageValue(data);
                case SdmPage.Capabilities0X16: return new SdmCapabilitiesPageValue(data);
                case SdmPage.ManufacturerIdentification0X50:
                case SdmPage.ProductInformation0X51: return AntPlusPageFactory.ParseAntPlusCommonPage(AntDeviceType.StrideSpeedAndDistance, data);
                default: throw new ArgumentOutOfRangeException("page", $"Unknown page for {AntDeviceType.StrideSpeedAndDistance}");
            }
        }
    }
}
