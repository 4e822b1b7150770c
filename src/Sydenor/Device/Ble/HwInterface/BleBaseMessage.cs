/*
 * Parses and formats the tilde-separated messages of the native BLE plug-in. The first field picks
 * the message type, and the remaining fields are kept in order as string content.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Device.Ble.HwInterface
{
    /// <summary>
    /// Message sent by the native BLE plug-in: "${Type}~${Content[0]}~${Content[1]}...",
    /// where Type is a <see cref="BleMessageType"/> (name or number).
    /// </summary>
    public class BleBaseMessage
    {
        public const char Separator = '~';

        public BleMessageType Type { get; }

        public List<string> Content { get; }

        public BleBaseMessage(BleMessageType type, List<string> content)
        {
            Type = type;
            // A null content list becomes an empty list, so Content is never null.
            Content = content ?? new List<string>();
        }

        public static BleBaseMessage ParseStringMessage(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var parts = message.Split(Separator);
            // TryParse accepts names and numbers. IsDefined then rejects numbers that match no
            // enum member, which TryParse alone would let through.
            if (!Enum.TryParse(parts[0], out BleMessageType type) || !Enum.IsDefined(typeof(BleMessageType), type))
            {
                throw new ArgumentException($"Invalid BLE message type [{parts[0]}] in message [{message}]", nameof(message));
            }

            // For "X~a~b", the content is ["a", "b"]. A message with no separator gives empty
            // content.
            return new BleBaseMessage(type, parts.Skip(1).ToList());
        }

        public override string ToString()
        {
            // The output uses ": " after the type, so it is meant for logging rather than for
            // parsing back.
            return $"{Type}: {string.Join(Separator.ToString(), Content)}";
        }
    }
}
