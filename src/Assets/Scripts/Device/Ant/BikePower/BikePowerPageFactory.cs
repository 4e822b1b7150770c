/*
 * Picks the page value class for a bicycle power payload by its byte 0. Calibration pages are
 * parsed only when bytes 1 and 2 mark a CTF offset message; other calibration pages and unlisted
 * pages give null, which AntDevice ignores. Pages 0x50 and 0x51 go to the common-page parser.
 */
using Sydenor.Backend.Device.Ant.BikePower.Ctf;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public static class BikePowerPageFactory
    {
        /// <summary>
        /// Parses the pages we use, other pages (pedal smoothness, parameters, manufacturer specific, ...) give null.
        /// </summary>
        public static BasePageValue ParsePage(byte[] data)
        {
            var pageType = BaseBikePowerPageValue.ParsePageType(data[0]);

            switch (pageType)
            {
                case BikePowerPage.Calibration0x01:
                    // Byte 1 must be the CTF calibration id and byte 2 the offset message id; any
                    // other calibration message is ignored.
                    if (data[1] == (byte) CalibrationPageId.CtfPowerSensorDefinedMessage0X10 && data[2] == (byte) CtfCalibrationMessageId.Offset0X01)
                    {
                        return new CtfCalibrationResponseMainDataPageValue(data);
                    }

                    return null;
                case BikePowerPage.PowerOnly0x10: return new PowerOnlyMainDataPageValue(data);
                case BikePowerPage.WheelTorque0x11: return new WheelTorqueMainDataPageValue(data);
                case BikePowerPage.CrankTorque0x12: return new CrankTorqueMainDataPageValue(data);
                case BikePowerPage.CtfMainData0x20: return new CtfMainDataPageValue(data);
                case BikePowerPage.ManufacturerIdentification0x50:
                case BikePowerPage.ProductInformation0x51: return AntPlusPageFactory.ParseAntPlusCommonPage(AntDeviceType.BikePower, data);
                default: return null;
            }
        }
    }
}
