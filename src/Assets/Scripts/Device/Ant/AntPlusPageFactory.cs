using System;
using Sydenor.Backend.Device.Ant.BikePower;
using Sydenor.Backend.Device.Ant.Cadence;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.Speed;
using Sydenor.Backend.Device.Ant.StrideSpeedAndDistance;
using Sydenor.Backend.Device.Ant.SpeedAndCadence;

namespace Sydenor.Backend.Device.Ant {
    /// <summary>
    /// Factory resolving ANT+ pages in ANT+ device types directly
    /// Directly means, that ANT+ page formats should be similar for all
    /// device types, so entry 0x19 with cadence content look like the same for
    /// BikePower, as well for Speed&Cadence devices.
    /// Although not all 'ANT+ pages factories' are that similar, the possible DeviceType
    /// allows to distinguish the concrete page and its meaning.
    /// </summary>
    public static class AntPlusPageFactory {
        /// <summary>
        /// Parse a ANT+ page value from the given device by transforming it's raw data content.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static BasePageValue ParsePage(AntDeviceType deviceType, byte[] data) {
            // Dispatches device-specific pages by device type. Unlisted types return null.
            // SpeedAndCadence builds one page class directly, whatever data[0] holds.
            switch (deviceType) {
                case AntDeviceType.HeartRate:
                    return HeartRatePageFactory.ParsePage(data);

                case AntDeviceType.FitnessEquipment:
                    return FePageFactory.ParsePage(data);

                case AntDeviceType.BikePower:
                    return BikePowerPageFactory.ParsePage(data);

                case AntDeviceType.CadenceOnly:
                    return CadencePageFactory.ParsePage(data);

                case AntDeviceType.SpeedOnly:
                    return SpeedPageFactory.ParsePage(data);

                case AntDeviceType.SpeedAndCadence:
                    return new SpeedAndCadencePageValue(data);

                case AntDeviceType.StrideSpeedAndDistance:
                    return SdmPageFactory.ParsePage(data);

                default:
                    return null;
            }

        }

        /// <summary>
        /// Parse ANT+ Common Pages
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static BaseAntPlusPageValue ParseAntPlusCommonPage(AntDeviceType deviceType, byte[] data) {
            // Byte 0 is the page number. Null or empty data throws here, before the 8-byte check
            // in the page constructors.
            var page = BaseAntPlusPageValue.ParsePageType(data[0]);
            switch (page) {

                // Command status pages are recognised but not parsed, so callers get null.
                case AntPlusCommonPage.CommandStatusRequest0X46:
                    return null;
                case AntPlusCommonPage.CommandStatusResponse0X47:
                    return null;
                case AntPlusCommonPage.ManufacturerIdentification0X50:
                    return new ManufacturerIdentificationPageValue(deviceType, data);
                case AntPlusCommonPage.ProductInformation0X51:
                    return new ProductInformationPageValue(deviceType, data);

                // Recognised common pages without a reader. They return null instead of throwing.
                case AntPlusCommonPage.GenericCommand0X49:
                case AntPlusCommonPage.OpenChannelCommand0X4A:
                case AntPlusCommonPage.ModeSettingsPage0X4C:
                case AntPlusCommonPage.MultiManufacturerInfo0X4E:
                case AntPlusCommonPage.MultiProductInfo0X4F:
                case AntPlusCommonPage.BatteryStatus0X52:
                case AntPlusCommonPage.TimeAndDate0X53:
                case AntPlusCommonPage.SubField0X54:
                case AntPlusCommonPage.ErrorDescription0X57:
                    // not supported
                    return null;
                // Any other byte throws ArgumentOutOfRangeException, so only data already known to
                // be a common page may be passed in.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
