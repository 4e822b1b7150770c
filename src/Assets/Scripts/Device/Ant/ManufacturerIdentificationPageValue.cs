using Sydenor.Backend.Device.Commands;
using static PeldaRia.Utils.BitConvertHelper;

namespace Sydenor.Backend.Device.Ant {
    /// <summary>
    /// ANT+ Common Page 0x50 (80): used to derive Manufacturer - useful with undefined Manufacturer ID.
    /// Nevertheless, we consider Manufacturer ID as the first option (Ids LookUp is straight forward and simple).
    /// Meaning that usually we have "ManufacturerId", however in case of "ValueRaw" will be defined
    /// and MfgId will be set to "unispecified"
    /// </summary>
    public class ManufacturerIdentificationPageValue: BaseAntPlusPageValue {

        public byte RawHwRevision { get; }

        /// <summary>
        /// Manufacturer by known Manufacturer Identifications
        /// https://www.thisisant.com/resources/search-member-id/
        /// </summary>
        public ManufacturerId RawManufacturerId { get; }

        /// <summary>
        /// As manufacturers maintain their own Product ID lists, so far <see cref="ModelNumber"/> is not a global constant
        /// and its interpretation depends on <see cref="ManufacturerId"/> (such as Allaria Fitness or Saris fpr Model 28)
        /// </summary>
        public ushort RawModelNumber { get; }

        /// <summary>
        /// Byte 3 holds the hardware revision, bytes 4 and 5 the manufacturer id, and bytes 6 and 7
        /// the model number. Bytes 1 and 2 are not read.
        /// </summary>
        public ManufacturerIdentificationPageValue(AntDeviceType deviceType, byte[] data) : base(deviceType, data) {
            this.CheckPage(AntPlusCommonPage.ManufacturerIdentification0X50);
            this.RawHwRevision = ToUInt8(data, 3);
            // The cast does not validate. Unknown ids stay as unnamed numeric enum values.
            this.RawManufacturerId = (ManufacturerId) ToUInt16(data, 4);
            this.RawModelNumber = ToUInt16(data, 6);
        }

        public override CommandResponseCode ToDeviceCommandResponseCode() {
            // Manufacturer ID doesn't contain any error response
            return CommandResponseCode.Success;
        }

        /// <summary>
        /// Only the three decoded fields are hashed, not DeviceType or RawData. The unchecked block
        /// lets the multiply by 397 wrap instead of throwing.
        /// </summary>
        public override int GetHashCode() {
            unchecked
            {
                var hashCode = this.RawHwRevision.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) this.RawManufacturerId;
                hashCode = (hashCode * 397) ^ this.RawModelNumber.GetHashCode();
                return hashCode;
            }
        }
    }
}
