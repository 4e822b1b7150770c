/*
 * Holds the fields of a Plug and Play identifier: where the vendor id was assigned, the vendor id,
 * the product id and the product version. VendorIdSource names the assigning bodies.
 */
namespace Sydenor.Backend.Device.Ble.DeviceInformation
{
    public struct PnPId
    {
        public VendorIdSource VendorIdSource { get; }

        public ushort VendorId { get; }

        public ushort ProductId { get; }

        public ushort ProductVersion { get; }

        public PnPId(VendorIdSource vendorIdSource, ushort vendorId, ushort productId, ushort productVersion)
        {
            VendorIdSource = vendorIdSource;
            VendorId = vendorId;
            ProductId = productId;
            ProductVersion = productVersion;
        }
    }

    public enum VendorIdSource
    {
        /// <summary>
        /// Zero marks an unknown source. Values the enum does not name can still arrive, because
        /// the source is cast straight from a raw byte.
        /// </summary>
        Unknown = 0x00,
        BluetoothSigAssignedId = 0x01,
        EsaOrUsbForumAssignedId = 0x02
    }
}
