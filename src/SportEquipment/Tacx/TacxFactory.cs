/*
 * Builds 13-byte packets around 8-byte payloads. GetPacket prefixes four fixed bytes and copies
 * the payload to offsets 4–11. It then writes an XOR checksum of bytes 0–11 at offset 12. Payloads
 * come from FeFactory, or for page requests from a fixed layout with the requested page in byte 6.
 */
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using System;
using System.Linq;

namespace Sydenor.Backend.Device.Tacx
{
	public static class TacxFactory
	{
		public static byte[] RequestPagePacket(FePage pages)
		{
			return GetPacket(new byte[] { 0x46, 0xFF, 0xFF, 0xFF, 0xFF, 0x02, (byte)pages, 0x01 });
		}

		public static byte[] SetPowerPacket(PowerParams p)
		{
			return GetPacket(FeFactory.SetPowerPacket(p));
		}

		public static byte[] SetUserConfigurationPacket(UserConfigurationParams p)
		{
			return GetPacket(FeFactory.SetUserConfigurationPacket(p));
		}

		public static byte[] SetWindPacket(WindParams p)
		{
			return GetPacket(FeFactory.SetWindPacket(p));
		}

		public static byte[] SetSlopePacket(TrackParams p)
		{
			return GetPacket(FeFactory.SetSlopePacket(p));
		}

		private static byte[] GetPacket(byte[] data)
		{
			// Null or empty data throws ArgumentNullException. Any other length except 8 throws
			// ArgumentException.
			if (data == null || data.Length == 0) throw new ArgumentNullException(nameof(data));
			if (data.Length != 8) throw new ArgumentException("Data must by 8 bytes long");

			byte[] packet = new byte[data.Length + 5];
			packet[0] = 0xA4;
			packet[1] = 0x09;
			packet[2] = 0x4F;
			packet[3] = 0x05;
			Array.Copy(data, 0, packet, 4, data.Length);
			packet[12] = CheckSum(packet.Take(12).ToArray());
			return packet;
		}

		/// <summary>
		/// XOR of every byte, so {0x01, 0x03} gives 0x02. A null or empty array throws.
		/// </summary>
		public static byte CheckSum(byte[] data)
		{
			if (data == null || data.Length == 0) throw new ArgumentException(nameof(data));

			byte checksum = data[0];
			for (int a = 1; a < data.Length; a++)
				checksum ^= data[a];

			return checksum;
		}
	}
}
