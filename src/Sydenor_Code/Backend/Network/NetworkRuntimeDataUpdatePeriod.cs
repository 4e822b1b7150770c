/*
 * Sizes rider runtime data per unreliable packet and works out how many low-rate periods are
 * needed for the riders beyond the high-rate packets. Call UpdateLowRatePeriod before reading
 * those values.
 */
using System;
using LiteNetLib;
using MPCommon;
using MPCommon.Messages;

namespace Sydenor.Backend.Network {
public class NetworkRuntimeDataUpdatePeriod {
	public const int HighRatePacketCount = 5;

	private const int DefaultHighRatePeriod = 1;
	private const int RuntimeDataSize = 18;

	private int RuntimeDataPacketHeaderSize { get; }
	public int HighRatePeriod { get; }
	public int LowRatePeriod { get; private set; }
	public int DataCountPerPacket { get; private set; }

	public NetworkRuntimeDataUpdatePeriod () {
		RuntimeDataPacketHeaderSize = DeliveryMethodExtension.UdpHeaderSize(DeliveryMethod.Unreliable) +
		                              MessageType.RidersRuntimeData.HeaderSize();
		HighRatePeriod = DefaultHighRatePeriod;
	}

	public void UpdateLowRatePeriod (int mtuSize, int ridersCount, int highRatePacketCount = HighRatePacketCount) {
		int dataCountPerPacket = (mtuSize - RuntimeDataPacketHeaderSize) / RuntimeDataSize;
		// This is ceiling division of the riders left after the high-rate packets. With 10 per
		// packet, 5 high-rate packets and 73 riders, (73-50+9)/10 gives 3. With 40 riders it gives
		// 0, which is raised to 1.
		LowRatePeriod = Math.Max(
			(ridersCount - highRatePacketCount * dataCountPerPacket + dataCountPerPacket - 1) / dataCountPerPacket,
			1
		);
		DataCountPerPacket = dataCountPerPacket;
	}
}
}
