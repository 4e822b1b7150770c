using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance
{
    /// <summary>
    /// DeviceType is always StrideSpeedAndDistance. No SDM page carries an error code, so every
    /// page reports Success.
    /// </summary>
    public abstract class SdmBasePageValue : BasePageValue
    {

        public static SdmPage ParsePageType(byte b) => (SdmPage) b;

        /// <summary>
        /// Sdm page type
        /// Requests pages: All: 1 - 4
        /// Capabilities page: 
        ///     0x50 page: 80, byte 2 (first optional feature byte) should be parsed acc. to <see cref="SdmCapabilitiesFlags"/>
        /// </summary> 
        /// 
        public SdmPage Page { get; }

        protected SdmBasePageValue(byte[] data) : base(AntDeviceType.StrideSpeedAndDistance, data) {
            // A plain cast with no validation. Unknown page bytes become unnamed SdmPage values.
            this.Page = ParsePageType(RawData[0]);
        }

        public override CommandResponseCode ToDeviceCommandResponseCode() {
            return CommandResponseCode.Success;
        }
    }
}
