/*
 * Builds Wattbike command packets in a 20-byte backing buffer. Each packet starts with a rolling
 * serial byte and a model-specific device byte, followed by an opcode and any parameters.
 */
using Sydenor.Backend.Utils.IO;
using System;

namespace Sydenor.Backend.Device.Ble.Wattbike {
	public static class WattbikeFactory {
		public static byte[] InitPacket(Model model) {
			var stream = CreateStream(model);
			stream.Write((byte)0x39);
			return stream.GetBytes();
		}

		public static byte[] SetSystemWeightPacket(Model model, SystemWeightParams p) {
			var stream = CreateStream(model);
			stream.Write((byte)0xBB);
			stream.Write(p.ByteData);
			return stream.GetBytes();
		}

		private static MemoryStreamWriter CreateStream(Model model) {
			var stream = new MemoryStreamWriter(new byte[20]);
			stream.Write(packetSerialNumber);
			stream.Write(DeviceInfoByte(model));
			// The serial is static and shared by all packets, and as a byte it wraps from 255 back
			// to 0; Reset restarts it at 0.
			packetSerialNumber++;
			return stream;
		}

		private static byte packetSerialNumber;

		public static void Reset() {
			packetSerialNumber = 0;
		}

		private static byte DeviceInfoByte(Model model) {
			switch (model) {
				case Model.Atom0X1A:
					return 0x03;
				case Model.AtomX0X1E:
				case Model.Atom0X1C:
				case Model.Atom0X26:
					return 0x06;
				default:
					// Unlisted models throw here, before the increment, so a failed packet does
					// not advance the serial.
					throw new ArgumentOutOfRangeException(nameof(model), model, null);
			}
		}
	}
}
