using System;
using Sydenor.Backend.Device.Ant.Scan;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
	/// <summary>
	/// config tells the receiver which opened channel the page belongs to, and response holds the
	/// received data page.
	/// </summary>
	public delegate void DataReceivedCallback(IAntHwInterface hwInterface, ChannelConfiguration config, byte[] response);

	public delegate void AntStateChanged(IAntHwInterface hwInterface, AntState state);

	/// <summary>
	/// Platform access to the ANT USB stick: scanning for ANT+ masters and one slave channel per created device.
	/// Events and callbacks are raised on the main thread.
	/// </summary>
	public interface IAntHwInterface : IDisposable
	{
		AntState AntState { get; }

		event AntStateChanged AntStateChangedEvent;

		bool IsDisposed { get; }

		/// <summary>
		/// Opens the scan (continuous / background) channel, every received broadcast is reported as <see cref="AntChannelInfo"/>.
		/// </summary>
		bool StartScan(Action<IAntHwInterface, AntChannelInfo> channelDiscovered);

		/// <summary>
		/// This ends the scan channel opened by StartScan.
		/// </summary>
		void StopScan();

		/// <summary>
		/// Opens a slave channel to the device given by <see cref="ChannelConfiguration.ChannelId"/>,
		/// every received data page (8 bytes) is passed to <paramref name="dataReceived"/>.
		/// </summary>
		bool OpenChannel(ChannelConfiguration config, DataReceivedCallback dataReceived);

		/// <summary>
		/// config is the same configuration that was passed to OpenChannel for this channel.
		/// </summary>
		void CloseChannel(ChannelConfiguration config);

		/// <summary>
		/// Sends 8 bytes page as acknowledged message to the device of the opened channel.
		/// </summary>
		bool SendAcknowledgedData(ChannelConfiguration config, byte[] data);
	}
}
