/*
 * Each method just returns the given parameter object's ByteData, so the page layouts are built by
 * the parameter classes.
 */
using Sydenor.Backend.Device.Tacx;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
	/// <summary>
	/// Builds the 8 byte FE-C control data pages.
	/// </summary>
	public static class FeFactory
	{
		public static byte[] SetPowerPacket(PowerParams p)
		{
			return p.ByteData;
		}

		public static byte[] SetUserConfigurationPacket(UserConfigurationParams p)
		{
			return p.ByteData;
		}

		public static byte[] SetWindPacket(WindParams p)
		{
			return p.ByteData;
		}

		public static byte[] SetSlopePacket(TrackParams p)
		{
			return p.ByteData;
		}
	}
}
