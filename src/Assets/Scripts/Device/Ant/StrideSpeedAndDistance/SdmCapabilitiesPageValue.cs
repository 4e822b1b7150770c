namespace Sydenor.Backend.Device.Ant.StrideSpeedAndDistance {

    /// <summary>
    /// Class to reader used concrete <see cref="SdmCapabilitiesPageValue"/> page i.e. class presents byte 2 in abc forms 
    /// e.g. <c>Capabilities.bit.2 == true</c>.
    /// </summary>
    public class SdmCapabilitiesPageValue : SdmBasePageValue {
        public SdmCapabilitiesFlags Capabilities { get; }

        public SdmCapabilitiesPageValue(byte[] data) : base(data) {
            // Byte 2 is cast to the flag set. Bits without a named flag are kept as they are.
            this.Capabilities = (SdmCapabilitiesFlags) data[2];
        }
    }
}
