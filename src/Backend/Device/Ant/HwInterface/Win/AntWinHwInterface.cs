/*
 * Public calls only record what each channel should carry, its configuration and receive callback,
 * in the AntChannel records. UpdateChannels then opens or closes native channels to match, and
 * every channel-closed event from the library runs it again, so a switch between scanning and
 * device channels finishes over several events. One instance is shared through GetInterface and is
 * replaced once it is disposed. Native callbacks copy the shared receive buffer and pass the bytes
 * to ProcessChannelEvent, which builds AntResponse objects and routes them to the discovery
 * callback or to the device callbacks.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.Scan;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.HwInterface.Win
{
	/// <summary>
	/// ANT USB stick driven through the plain C API of the Dynastream ANT library (ANT_DLL).
	/// Channel 0 is the continuous scan channel, channels 1..7 are slave channels of the created devices.
	/// While scanning the radio belongs to the scan channel: the slave channels are closed and their devices
	/// get their pages from the scan channel, the state is <see cref="AntState.ReadyNoChannelAvailable"/>.
	/// The library calls back on its receive thread, the data is passed on on the main thread.
	/// </summary>
	public class AntWinHwInterface : IAntHwInterface
	{
		#region Native

		private const string DllImportName = "ANT_DLL";

		private const byte UsbDeviceNumber = 0;
		private const uint BaudRate = 57600;
		private const byte NetworkNumber = 0;
		private const byte SlaveChannelType = 0x00;
		/// <summary>
		/// One scan channel plus seven slave channels, so at most seven devices can be configured
		/// at once.
		/// </summary>
		private const byte MaxChannels = 8;
		private const byte ScanChannel = 0;

		/// <summary>
		/// ANT+ managed network key.
		/// </summary>
		// Placeholder: the licensed ANT+ network key is supplied with the build, as the other keys of the app are.
		private static readonly byte[] AntPlusNetworkKey = new byte[8];

		// MESG_MAX_SIZE_VALUE, the receive buffer holds the message contents starting by the channel number
		private const int RxBufferSize = 41;
		/// <summary>
		/// A plain data message: the channel number plus 8 data bytes.
		/// </summary>
		private const int DataMessageLength = 9;
		/// <summary>
		/// In flagged messages the flag byte follows those 9 bytes, and the extended fields it
		/// announces come after it.
		/// </summary>
		private const int FlagOffset = 9;

		// channel events of ANT_DLL
		private const byte EventChannelClosed = 0x07;
		private const byte EventRxBroadcast = 0x9A;
		private const byte EventRxAcknowledged = 0x9B;
		private const byte EventRxFlagBroadcast = 0xA3;
		private const byte EventRxFlagAcknowledged = 0xA4;

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate bool ChannelEventFunction(byte channel, byte eventId);

		[DllImport(DllImportName, EntryPoint = "ANT_Init", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_Init(byte usbDeviceNumber, uint baudRate);

		[DllImport(DllImportName, EntryPoint = "ANT_Close", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ANT_Close();

		[DllImport(DllImportName, EntryPoint = "ANT_AssignChannelEventFunction", CallingConvention = CallingConvention.Cdecl)]
		private static extern void ANT_AssignChannelEventFunction(byte channel,
			[MarshalAs(UnmanagedType.FunctionPtr)] ChannelEventFunction channelEvent, IntPtr rxBuffer);

		[DllImport(DllImportName, EntryPoint = "ANT_SetNetworkKey", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_SetNetworkKey(byte networkNumber, byte[] key);

		[DllImport(DllImportName, EntryPoint = "ANT_SetLibConfig", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_SetLibConfig(byte libConfigFlags);

		[DllImport(DllImportName, EntryPoint = "ANT_AssignChannel", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_AssignChannel(byte channel, byte channelType, byte networkNumber);

		[DllImport(DllImportName, EntryPoint = "ANT_SetChannelId", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_SetChannelId(byte channel, ushort deviceNumber, byte deviceType, byte transmissionType);

		[DllImport(DllImportName, EntryPoint = "ANT_SetChannelPeriod", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_SetChannelPeriod(byte channel, ushort period);

		[DllImport(DllImportName, EntryPoint = "ANT_SetChannelRFFreq", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_SetChannelRFFreq(byte channel, byte rfFrequency);

		[DllImport(DllImportName, EntryPoint = "ANT_OpenChannel", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_OpenChannel(byte channel);

		[DllImport(DllImportName, EntryPoint = "ANT_CloseChannel", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_CloseChannel(byte channel);

		[DllImport(DllImportName, EntryPoint = "ANT_OpenRxScanMode", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_OpenRxScanMode();

		[DllImport(DllImportName, EntryPoint = "ANT_SendAcknowledgedData", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool ANT_SendAcknowledgedData(byte channel, byte[] data);

		#endregion

		private static AntWinHwInterface instance;

		/// <summary>
		/// Debug logging needs both the logger's debug level and one of the two adapter switches.
		/// </summary>
		private static bool Debug => log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

		/// <summary>
		/// Indexed by channel number; index 0 is the scan channel.
		/// </summary>
		private readonly AntChannel[] channels = new AntChannel[MaxChannels];

		// kept here so that the delegate given to the native library is not collected
		private readonly ChannelEventFunction channelEventFunction;

		/// <summary>
		/// A single unmanaged buffer given to the library for every channel.
		/// </summary>
		private IntPtr rxBuffer = IntPtr.Zero;
		/// <summary>
		/// Set as soon as ANT_Init succeeds, even if later setup fails, so Dispose still closes the
		/// library.
		/// </summary>
		private bool initialized;
		private Action<IAntHwInterface, AntChannelInfo> channelDiscovered;
		private bool scanning;

		public AntState AntState { get; private set; }

		public event AntStateChanged AntStateChangedEvent;

		public bool IsDisposed { get; private set; }

		#region LifeCycle

		public static AntWinHwInterface GetInterface()
		{
			// A disposed instance is replaced, which runs the native setup again.
			if (instance == null || instance.IsDisposed)
			{
				instance = new AntWinHwInterface();
			}

			return instance;
		}

		private AntWinHwInterface()
		{
			for (var i = 0; i < MaxChannels; i++)
			{
				channels[i] = new AntChannel((byte) i);
			}

			// Assigned before Init hands it to the library for every channel.
			channelEventFunction = OnChannelEvent;

			try
			{
				// A missing library or entry point throws on the first native call. That is caught
				// below, logged once per app, and ANT is marked unavailable.
				AntState = Init() ? AntState.Ready : AntState.Unavailable;
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
				log.OncePerApp(nameof(AntWinHwInterface), e.GetType())?.Warn(e, $"ANT library {DllImportName} not available, ANT+ is off");
				AntState = AntState.Unavailable;
			}
		}

		private bool Init()
		{
			if (!ANT_Init(UsbDeviceNumber, BaudRate))
			{
				log.OncePerApp(nameof(AntWinHwInterface), nameof(ANT_Init))?.Info("No ANT USB stick found, ANT+ is off");
				return false;
			}

			initialized = true;
			// Allocated only after a stick has answered, and freed in Dispose.
			rxBuffer = Marshal.AllocHGlobal(RxBufferSize);
			foreach (var channel in channels)
			{
				ANT_AssignChannelEventFunction(channel.Number, channelEventFunction, rxBuffer);
			}

			// Device id and RSSI are requested in every flagged message; ProcessChannelEvent reads
			// both from the extended bytes of scan pages.
			if (!ANT_SetNetworkKey(NetworkNumber, AntPlusNetworkKey) ||
			    !ANT_SetLibConfig((byte) (LibConfigFlags.MESG_OUT_INC_DEVICE_ID_0x80 | LibConfigFlags.MESG_OUT_INC_RSSI_0x40)))
			{
				log.OncePerApp(nameof(AntWinHwInterface), nameof(ANT_SetNetworkKey))?.Warn("ANT USB stick does not respond, ANT+ is off");
				return false;
			}

			foreach (var channel in channels)
			{
				// Every channel, including the scan channel, is assigned as a slave on network 0.
				ANT_AssignChannel(channel.Number, SlaveChannelType, NetworkNumber);
			}

			if (Debug)
			{
				log.Debug("ANT USB stick initialized");
			}

			return true;
		}

		public void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}

			if (initialized)
			{
				// Only channels the library still has open are closed before ANT_Close.
				foreach (var channel in channels.Where(c => c.Opened))
				{
					ANT_CloseChannel(channel.Number);
				}

				ANT_Close();
				initialized = false;
			}

			if (rxBuffer != IntPtr.Zero)
			{
				// Freed only after ANT_Close has shut the library down.
				Marshal.FreeHGlobal(rxBuffer);
				rxBuffer = IntPtr.Zero;
			}

			// Trigger state event prior all event handlers is cleaned
			SetState(AntState.Disposed);

			AntStateChangedEvent = null;
			channelDiscovered = null;
			scanning = false;
			IsDisposed = true;
		}

		#endregion

		#region Scan

		public bool StartScan(Action<IAntHwInterface, AntChannelInfo> channelDiscovered)
		{
			// Refused when the stick is unavailable, not ready or disposed.
			if (!IsReady)
			{
				return false;
			}

			this.channelDiscovered = channelDiscovered;
			scanning = true;
			UpdateChannels();
			// UpdateChannels clears scanning when the scan channel fails to open, so false here
			// means the scan did not start. True can also mean the scan is waiting for slave
			// channels to report closed.
			return scanning;
		}

		public void StopScan()
		{
			// The discovery callback is dropped even when no scan is running.
			channelDiscovered = null;
			if (!scanning)
			{
				return;
			}

			scanning = false;
			UpdateChannels();
		}

		#endregion

		#region Channels

		public bool OpenChannel(ChannelConfiguration config, DataReceivedCallback dataReceived)
		{
			if (!IsReady)
			{
				return false;
			}

			// A configuration whose channel id is already held reuses that channel and replaces
			// its callback.
			var channel = FindChannel(config);
			if (channel == null)
			{
				// A channel is free only when it has no configuration and is not open in the
				// library, so a channel still closing is skipped. For example, with channels 1 to
				// 7 all configured this returns false.
				channel = channels.FirstOrDefault(c => c.Number != ScanChannel && c.IsFree);
				if (channel == null)
				{
					log.Warn($"No free ANT channel for {config}");
					return false;
				}
			}

			channel.Configuration = config;
			channel.DataReceived = dataReceived;
			UpdateChannels();
			// True means the channel is reserved. While scanning, the native open waits until the
			// scan channel has closed.
			return true;
		}

		public void CloseChannel(ChannelConfiguration config)
		{
			var channel = FindChannel(config);
			if (channel == null)
			{
				return;
			}

			// The record keeps Opened until the library reports the close, so the channel becomes
			// free only then.
			channel.Configuration = null;
			channel.DataReceived = null;
			UpdateChannels();
		}

		public bool SendAcknowledgedData(ChannelConfiguration config, byte[] data)
		{
			if (!IsReady)
			{
				return false;
			}

			var channel = FindChannel(config);
			// Only a channel that is open natively and not closing can send, so sending fails
			// while scanning.
			return channel != null && channel.Opened && !channel.Closing && ANT_SendAcknowledgedData(channel.Number, data);
		}

		private bool IsReady => !IsDisposed && (AntState == AntState.Ready || AntState == AntState.ReadyNoChannelAvailable);

		private AntChannel FindChannel(ChannelConfiguration config)
		{
			// Matches by channel id only; the period and frequency of the stored configuration are
			// not compared.
			return channels.FirstOrDefault(c => c.Configuration != null && c.Configuration.ChannelId.Equals(config.ChannelId));
		}

		/// <summary>
		/// Brings the native channels to the wanted state: the scan channel alone while scanning, otherwise a slave channel
		/// for every configuration. A channel is reused only after the library reports it closed.
		/// </summary>
		private void UpdateChannels()
		{
			var scanChannel = channels[ScanChannel];
			foreach (var channel in channels.Where(c => c.Number != ScanChannel))
			{
				// A slave channel runs only when it is configured, no scan is wanted and the scan
				// channel is fully closed. For example, just after StopScan the scan channel is
				// still open, so the slaves reopen only when its closed event comes back.
				var wanted = channel.Configuration != null && !scanning && !scanChannel.Opened;
				if (wanted && !channel.Opened)
				{
					// A failed open leaves Opened false, so the next call here tries again.
					OpenNativeChannel(channel);
				}
				else if (!wanted && channel.Opened && !channel.Closing)
				{
					CloseNativeChannel(channel);
				}
			}

			// All also counts slave channels that are still closing. Starting a scan with channel
			// 1 open first closes channel 1, and the scan channel opens when channel 1's closed
			// event runs this method again.
			if (scanning && !scanChannel.Opened && channels.All(c => !c.Opened))
			{
				// Channel id 0, 0, 0 is the wildcard that accepts any device. ANT_OpenRxScanMode
				// takes no channel number and opens the receive scan on channel 0.
				scanChannel.Opened = ANT_SetChannelId(ScanChannel, 0, 0, 0) &&
				                     ANT_SetChannelRFFreq(ScanChannel, ChannelConfiguration.AntPlusRfFrequency) &&
				                     ANT_OpenRxScanMode();
				if (!scanChannel.Opened)
				{
					log.Warn("Unable to open ANT scan channel");
					scanning = false;
					channelDiscovered = null;
				}
			}
			else if (!scanning && scanChannel.Opened && !scanChannel.Closing)
			{
				CloseNativeChannel(scanChannel);
			}

			// The state stays ReadyNoChannelAvailable from the scan request until the scan channel
			// has reported closed.
			SetState(scanning || scanChannel.Opened ? AntState.ReadyNoChannelAvailable : AntState.Ready);
		}

		private static void OpenNativeChannel(AntChannel channel)
		{
			var config = channel.Configuration;
			var id = config.ChannelId;
			// The steps run in order and stop at the first call that fails.
			channel.Opened = ANT_SetChannelId(channel.Number, id.DeviceNumber, (byte) id.DeviceTypeId, id.TransmissionTypeId) &&
			                 ANT_SetChannelPeriod(channel.Number, config.ChannelPeriod) &&
			                 ANT_SetChannelRFFreq(channel.Number, config.RfFrequency) &&
			                 ANT_OpenChannel(channel.Number);
			if (!channel.Opened)
			{
				log.Warn($"Unable to open ANT channel {channel.Number}: {config}");
			}
			else if (Debug)
			{
				log.Debug($"ANT channel {channel.Number} opened: {config}");
			}
		}

		private static void CloseNativeChannel(AntChannel channel)
		{
			// Set before the call so that UpdateChannels and SendAcknowledgedData leave the
			// channel alone until its closed event arrives. It is reset on failure so that a later
			// update tries again.
			channel.Closing = true;
			if (!ANT_CloseChannel(channel.Number))
			{
				channel.Closing = false;
				log.Warn($"Unable to close ANT channel {channel.Number}");
			}
		}

		private void SetState(AntState state)
		{
			// Listeners hear only real changes of state.
			if (AntState == state)
			{
				return;
			}

			AntState = state;
			if (Debug)
			{
				log.Debug($"ANT state changed: {state}");
			}

			AntStateChangedEvent?.Invoke(this, state);
		}

		#endregion

		#region Native events

		/// <summary>
		/// Called by the library on its receive thread, the receive buffer is valid only during the call.
		/// </summary>
		private bool OnChannelEvent(byte channel, byte eventId)
		{
			byte[] contents = null;
			switch (eventId)
			{
				case EventRxBroadcast:
				case EventRxAcknowledged:
					// Copied here on the receive thread; only the copy is passed to the main
					// thread.
					contents = ReadRxBuffer(DataMessageLength);
					break;
				case EventRxFlagBroadcast:
				case EventRxFlagAcknowledged:
					var flags = (LibConfigFlags) Marshal.ReadByte(rxBuffer, FlagOffset);
					// The flag byte plus the fields it announces. For example, both flags give 9 +
					// 1 + 4 + 3 = 17 bytes.
					var length = FlagOffset + 1 +
					             (flags.HasFlag(LibConfigFlags.MESG_OUT_INC_DEVICE_ID_0x80) ? 4 : 0) +
					             (flags.HasFlag(LibConfigFlags.MESG_OUT_INC_RSSI_0x40) ? 3 : 0);
					contents = ReadRxBuffer(length);
					break;
				case EventChannelClosed:
					break;
				default:
					// Any other event is ignored and never reaches the main thread.
					return true;
			}

			// Runs through Execute's marshaller, which UnityBootstrapperBase.Initialize points at
			// the main thread's synchronization context when one exists.
			Execute.BeginOnUIThread(() => ProcessChannelEvent(channel, eventId, contents));
			return true;
		}

		private byte[] ReadRxBuffer(int length)
		{
			var contents = new byte[length];
			Marshal.Copy(rxBuffer, contents, 0, length);
			return contents;
		}

		private void ProcessChannelEvent(byte channelNumber, byte eventId, byte[] contents)
		{
			// Events queued before Dispose are dropped, and a channel number outside the array is
			// ignored.
			if (IsDisposed || channelNumber >= MaxChannels)
			{
				return;
			}

			var channel = channels[channelNumber];
			if (eventId == EventChannelClosed)
			{
				if (Debug)
				{
					log.Debug($"ANT channel {channelNumber} closed");
				}

				// The closed event is what frees the channel and lets UpdateChannels take the next
				// step, such as opening the scan channel.
				channel.Opened = false;
				channel.Closing = false;
				UpdateChannels();
				return;
			}

			// The event id is mapped back to the matching ANT message id so that AntResponse can
			// read the contents as a data message.
			var messageId = eventId == EventRxBroadcast || eventId == EventRxFlagBroadcast
				? AntMessageId.BroadcastData0X4E
				: AntMessageId.AcknowledgedData0X4F;
			var response = new AntResponse(channelNumber, DateTime.Now, (byte) messageId, contents);
			var data = response.GetData();

			if (channelNumber == ScanChannel)
			{
				var channelId = response.GetDeviceIdFromExt();
				// A scan page with no device id in its extended bytes is dropped.
				if (channelId == null)
				{
					return;
				}

				channelDiscovered?.Invoke(this, new AntChannelInfo(channelId, data, response.GetRssiFromExt()));

				// the slave channels are closed while scanning, their devices are fed from the scan channel
				foreach (var deviceChannel in channels.Where(c => c.Configuration != null && c.Configuration.ChannelId.Equals(channelId)).ToList())
				{
					// ToList fixed the matching channels before the first callback, so a callback
					// that changes configurations does not change which channels get this page.
					deviceChannel.DataReceived?.Invoke(this, deviceChannel.Configuration, data);
				}

				return;
			}

			// A channel cleared by CloseChannel while its events were queued has no configuration
			// and gets nothing.
			if (channel.Configuration != null)
			{
				channel.DataReceived?.Invoke(this, channel.Configuration, data);
			}
		}

		#endregion

		private class AntChannel
		{
			public readonly byte Number;
			public ChannelConfiguration Configuration;
			public DataReceivedCallback DataReceived;

			/// <summary>
			/// Opened in the library, until it reports the channel closed.
			/// </summary>
			public bool Opened;

			/// <summary>
			/// True from a close request until the library's closed event.
			/// </summary>
			public bool Closing;

			public AntChannel(byte number)
			{
				Number = number;
			}

			public bool IsFree => Configuration == null && !Opened;
		}

		private static readonly NLogger log = SydenorLogger.GetLogger();
	}
}
