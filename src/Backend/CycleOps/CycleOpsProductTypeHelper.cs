/*
 * Maps the product id of a device information PnP ID to a CycleOps trainer family by switching
 * over three known ids.
 */
using Sydenor.Backend.Device.Ble.DeviceInformation;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    /// <summary>
    /// Trainer family from the product id of the device information PnP ID.
    /// </summary>
    public static class CycleOpsProductTypeHelper
    {
        /// <summary>
        /// Ids 1 to 3 equal the numeric values of the ProductType members they map to, but the
        /// switch maps each one explicitly instead of casting.
        /// </summary>
        private const ushort PowerBeamProductId = 0x0001;
        private const ushort PhantomProductId = 0x0002;
        private const ushort DirectDriveTrainerProductId = 0x0003;

        public static ProductType CreateFromProductPnpId(PnPId pnpId)
        {
            switch (pnpId.ProductId)
            {
                case PowerBeamProductId:
                    return ProductType.PowerBeam;
                case PhantomProductId:
                    return ProductType.Phantom;
                case DirectDriveTrainerProductId:
                    return ProductType.DirectDriveTrainer;
                // Any other id, including 0, gives Unknown instead of throwing.
                default:
                    return ProductType.Unknown;
            }
        }
    }
}
