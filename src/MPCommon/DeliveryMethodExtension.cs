using LiteNetLib;

namespace MPCommon
{
    public static class DeliveryMethodExtension
    {
        /// <summary>
        /// Size of the LiteNetLib header that a packet sent with the delivery method carries in its UDP payload.
        /// </summary>
        public static int UdpHeaderSize(this DeliveryMethod deliveryMethod)
        {
            return deliveryMethod == DeliveryMethod.Unreliable
                ? NetConstants.HeaderSize
                : NetConstants.ChanneledHeaderSize;
        }
    }
}
