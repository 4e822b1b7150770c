namespace Sydenor.Backend.Device.Ant {
    /// <summary>
    /// Raw identification of a device model as read from ANT+ pages (common page 0x50 or device specific pages),
    /// model number and hardware revision are interpreted per manufacturer (see the manufacturers' Identification classes).
    /// </summary>
    public struct ModelIdentification {
        public ManufacturerId RawManufacturerId;
        public ushort RawModelNumber;
        public byte RawHwRevision;

        public override string ToString() {
            return $"manufacturer: {RawManufacturerId}, model: {RawModelNumber}, hw: {RawHwRevision}";
        }
    }
}
