/*
 * Picks the page reader from the page number in byte 0 of an FE-C payload, so each FE reader's own
 * page check passes when it is reached through here.
 */
namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public static class FePageFactory
    {
        /// <summary>
        /// Parses the FE-C pages we use, other pages give null.
        /// </summary>
        public static BaseAntPlusPageValue ParsePage(byte[] data)
        {
            // Any byte can be cast to FePage even when it names no member. Such values reach
            // default and give null, so callers must handle null.
            switch ((FePage) data[0])
            {
                case FePage.GeneralFeDataPage0X10: return new GeneralFeDataPageValue(data);
                case FePage.GeneralSettingsPage0X11: return new GeneralSettingsFePageValue(data);
                case FePage.SpecificTrainerDataPage0X19: return new BikeTrainerFePageValue(data);
                case FePage.TrainerTorqueDataPage0X1A: return new TrainerTorqueFePageValue(data);
                case FePage.FeCapabilitiesPage0X36: return new FeCapabilitiesPageValue(data);
                case FePage.CommandStatusPage0X47: return new CommandStatusFePageValue(data);
                case FePage.ManufacturerIdentificationPage0X50:
                // Manufacturer and product pages are common ANT+ pages, so they go to the shared
                // common-page factory, tagged with the FE device type.
                case FePage.ProductInformationPage0X51: return AntPlusPageFactory.ParseAntPlusCommonPage(AntDeviceType.FitnessEquipment, data);
                default: return null;
            }
        }
    }
}
