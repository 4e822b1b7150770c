/*
 * Wraps one message received on an ANT channel and extracts its fields by byte offset. Which
 * offsets apply depends on ResponseId and on the message length. Messages of 13 bytes or more are
 * treated as extended and are read through SplitExtMessage. The legacy ids place the channel id
 * before the payload, while the flagged ids put a flags byte after the payload that says which
 * trailers follow. GetMessageId and GetChannelEventCode are only valid for response events and
 * throw otherwise. The device-id and RSSI getters turn any failure into null.
 */
using System;
using System.Linq;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// Representation of a response message received over the ANT interface from another device.
    /// </summary>
    public class AntResponse
    {
        public readonly byte AntChannel;
        public readonly DateTime TimeReceived;
        public readonly AntMessageId ResponseId;
        /// <summary>
        /// Raw bytes whose layout depends on ResponseId; every getter indexes into this array.
        /// </summary>
        public readonly byte[] MessageContents;

        private static readonly AiUnity.NLog.Core.NLogger log = SydenorLogger.GetLogger();
        private static bool Debug => log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);
        private static bool Info => log.IsInfoEnabled;

        /// <summary>
        /// Chooses which slice SplitExtMessage cuts out of an extended message.
        /// </summary>
        enum ExtMsgParts
        {
            DataPayload,
            DeviceId,
            Rssi,
        }

        internal AntResponse(
            byte antChannel,
            DateTime timeReceived,
            byte responseId,
            byte[] messageContents
        )
        {
            AntChannel = antChannel;
            TimeReceived = timeReceived;
            ResponseId = (AntMessageId) responseId;
            MessageContents = messageContents;
        }

        /// <summary>
        /// Only for response events; byte 1 is read as the message id, and any other response type
        /// throws.
        /// </summary>
        public AntMessageId GetMessageId()
        {
            CheckResponseEvent();
            return (AntMessageId) MessageContents[1];
        }

        public AntEventId GetChannelEventCode()
        {
            CheckResponseEvent();
            return (AntEventId) MessageContents[2];
        }

        /// <summary>
        /// Under 13 bytes, bytes 1 to 8 are returned. An extended message whose id is neither
        /// legacy nor flagged makes this throw.
        /// </summary>
        public byte[] GetData()
        {
            if (IsExtended())
            {
                return SplitExtMessage(ExtMsgParts.DataPayload);
            }
            else
            {
                /* Else just split normally from 1 - 9 */
                return MessageContents
                       .Skip(1).Take(8).ToArray();
            }
        }

        // Returns the Channel ID present in an extended message
        public AntChannelId GetDeviceIdFromExt()
        {
            try
            {
                // The first two bytes form the device number, low byte first. For example, 0x34,
                // 0x12 gives 0x1234. The third byte has its top bit cleared to become the device
                // type, and the fourth byte is the transmission type.
                var id = SplitExtMessage(ExtMsgParts.DeviceId);
                return new AntChannelId(
                    (ushort) ((id[0] + (id[1] << 8))),
                    (byte) (id[2] & 0x7F),
                    id[3]
                );
            }
            catch (Exception e)
            {
                // A missing or malformed id is expected here; it is logged only when adapter
                // debugging is on, and the caller gets null.
                if (Debug)
                {
                    log.Debug(e, "Unable to get Channel ID");
                }
                return null;
            }
        }

        public Rssi? GetRssiFromExt()
        {
            try
            {
                var rssi = SplitExtMessage(ExtMsgParts.Rssi);
                // Only a first byte of 0x20 is accepted; anything else is rejected and ends as
                // null through the catch below.
                if (rssi[0] != 0x20)
                {
                    throw new Exception("Unable to interpret 0x" + rssi.ToHexString() + " as valid RSSI");
                }

                // The value byte is reinterpreted as signed, so 0xC4 becomes -60.
                return new Rssi()
                {
                    MeasurementType = rssi[0],
                    Value = (sbyte)rssi[1],
                    Threshold = rssi[2],
                };
            }
            catch
            {
                // Every failure is swallowed, including legacy messages and absent RSSI flags, so
                // callers see null without any log entry.
                return null;
            }
        }

        void CheckResponseEvent()
        {
            // Guards the getters that read the fixed event-response byte positions.
            if (ResponseId != AntMessageId.ResponseEvent0X40)
                throw new Exception("Response is not a response event");
        }

        private bool IsExtended()
        {
            // Std msgs (0x4E,0x4F...) are always 13 or greater
            return MessageContents.Length >= 13;
        }

        /// <summary>
        /// The format check comes first, so a short message throws here before any slicing.
        /// </summary>
        byte[] SplitExtMessage(ExtMsgParts whichPart)
        {
            if(!IsExtended())
            {
                throw new Exception("Response is not an extended message");
            }

            switch(whichPart)
            {
                case ExtMsgParts.DataPayload:
                    if (IsLegacyExtendedMessage())
                    {
                        // data payload: bytes 6-13, so skip 5 and take 8
                        return MessageContents.Skip(5).Take(8).ToArray();
                    }
                    else if (IsFlaggedExtendedMessage())
                    {
                        // data payload: bytes 2-9, so skip 1 and take 8
                        return MessageContents.Skip(1).Take(8).ToArray();
                    }
                    else
                    {
                        throw new Exception("Response is not an extended message");
                    }

                case ExtMsgParts.DeviceId:
                    if(IsLegacyExtendedMessage())
                    {
                        return MessageContents.Skip(1).Take(4).ToArray();
                    }
                    else if(IsFlaggedExtendedMessage())
                    {
                        // In flagged messages the flags byte sits at index 9, right after the
                        // 8-byte payload at indices 1 to 8.
                        var flags = (LibConfigFlags)MessageContents[9];
                        if (!flags.HasFlag(LibConfigFlags.MESG_OUT_INC_DEVICE_ID_0x80))
                        {
                            throw new Exception("Response does not contain a channel ID");
                        }

                        return MessageContents.Skip(10).Take(4).ToArray();
                    }
                    else
                    {
                        throw new Exception("Response is not an extended message");
                    }

                case ExtMsgParts.Rssi:
                    if (IsLegacyExtendedMessage())
                    {
                        throw new Exception("Legacy response does not contain a RSSI");
                    }
                    else if (IsFlaggedExtendedMessage())
                    {
                        var flags = (LibConfigFlags)MessageContents[9];
                        if (!flags.HasFlag(LibConfigFlags.MESG_OUT_INC_RSSI_0x40))
                        {
                            throw new Exception("Response does not contain a RSSI");
                        }

                        // The RSSI follows the channel id when one is present. Flags with both
                        // bits set give offset 14, and RSSI alone gives 10; three bytes are taken
                        // in either case.
                        var offset = 10;
                        if (flags.HasFlag(LibConfigFlags.MESG_OUT_INC_DEVICE_ID_0x80))
                        {
                            offset += 4;
                        }

                        return MessageContents.Skip(offset).Take(3).ToArray();
                    }
                    else
                    {
                        throw new Exception("Response is not an extended message");
                    }

                default:
                    throw new Exception("Invalid extMsgPart");
            }
        }

        /// <summary>
        /// Legacy extended ids: the 4-byte channel id comes at indices 1 to 4, the payload follows
        /// it, and there is no RSSI.
        /// </summary>
        private bool IsLegacyExtendedMessage()
        {
            return ResponseId == AntMessageId.ExtBroadcastData0X5D
                   || ResponseId == AntMessageId.ExtAcknowledgedData0X5E
                   || ResponseId == AntMessageId.ExtBurstData0X5F;
        }

        /// <summary>
        /// Flagged ids: the payload comes first and the flags byte at index 9 tells which trailers
        /// follow.
        /// </summary>
        private bool IsFlaggedExtendedMessage()
        {
            return ResponseId == AntMessageId.BroadcastData0X4E
                   || ResponseId == AntMessageId.AcknowledgedData0X4F
                   || ResponseId == AntMessageId.BurstData0X50;
        }
    }
}
