/*
 * Gives the byte size of each message type's fixed header so that size budgets can be computed
 * before any items are added.
 */
using System;

namespace MPCommon.Messages
{
    public static class MessageTypeExtension
    {
        /// <summary>
        /// Size of the message header, before its items.
        /// </summary>
        public static int HeaderSize(this MessageType type)
        {
            switch (type)
            {
                case MessageType.RidersInfo:
                case MessageType.RidersRuntimeData:
                case MessageType.RidersInfoRequest:
                    // A type byte plus a one-byte item count makes 2 bytes.
                    return sizeof(byte) + sizeof(byte);
                case MessageType.SplitResults:
                    // A type byte, a short split index and a count byte make 1 + 2 + 1 = 4 bytes,
                    // matching SplitResultsMessage.Serialize.
                    return sizeof(byte) + sizeof(short) + sizeof(byte);
                case MessageType.SplitResultsRequest:
                    return sizeof(byte) + sizeof(short);
                default:
                    // Any type without a known header layout throws.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
    }
}
