using System.Globalization;
using Sydenor.Backend.Device.Commands;
using static PeldaRia.Utils.BitConvertHelper;

namespace Sydenor.Backend.Device.Ant {
    /// <summary>
    /// ANT+ Common Page 0x51 (81): 
    /// Product details useful to differentiate Products of the same Manufacturer (which might share the same ModelNr).
    /// Supplemental Hardware revision as not much essential for ANT+ was omitted (sever concurrent data's)
    /// </summary>
    public class ProductInformationPageValue : BaseAntPlusPageValue {
        /// <summary>
        /// An all-ones serial means no serial is present.
        /// </summary>
        private const uint InvalidSerialNumber = 0xffffffff;
        private const uint InvalidSupplementalSwRevision = 0xff;

        /// <summary>
        /// Revision formatted as string one of the following formats: M.mm; M.m; or Mmm. Where M=Major; m=Minor; b=Build
        /// </summary>
        public string SwRevision { get; }

        /// <summary>
        /// The device serial number is a 32 bit number which is unique to the transmitting ANT device.
        /// It can be used to uniquely identify a channel. A manufacturer will determine a way to enter
        /// this number into the device during its production so that it is burned into memory and cannot
        /// be altered later on. For devices which require the supplemental serial number and revision number,
        /// all bytes will be 0xFF. 
        /// </summary>
        public uint? SerialNumber { get; }

        public ProductInformationPageValue(AntDeviceType deviceType, byte[] data) : base(deviceType, data) {
            this.CheckPage(AntPlusCommonPage.ProductInformation0X51);
            // 30) SW revision, main
            byte mainSwRevision = ToUInt8(data, 2);
            // 31) SW revision, supplemental
            byte supplementalSwRevision = ToUInt8(data, 3);
            // When byte 2 is 0xFF, the result is byte 3 / 10 with one decimal: byte 3 = 25 gives
            // "2.5". Otherwise it is (byte 3 * 100 + byte 2) / 1000 with three decimals: byte 2 =
            // 12 and byte 3 = 3 give "0.312". The invariant culture keeps the dot separator on
            // every locale.
            this.SwRevision = mainSwRevision == InvalidSupplementalSwRevision ? (supplementalSwRevision / 10.0).ToString("F1", CultureInfo.InvariantCulture) : ((supplementalSwRevision*100 + mainSwRevision)/1000.0).ToString("F3", CultureInfo.InvariantCulture);
            // Bytes 4 to 7. On the sentinel, SerialNumber stays null.
            uint serialNr = ToUInt32(data, 4);
            if (serialNr != InvalidSerialNumber)
            {
                this.SerialNumber = serialNr;
            }
        }

        public override CommandResponseCode ToDeviceCommandResponseCode() {
            // product information description has no error type
            return CommandResponseCode.Success;
        }
    }
}
