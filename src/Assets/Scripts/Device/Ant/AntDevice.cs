/*
 * Manages one ANT slave channel for a device. The constructor subscribes to the hardware
 * interface's state changes, tries to open the channel and starts a one-second timer. Each
 * received payload goes to DataReceived, which stamps the last data time, parses the page by the
 * channel's device type and hands any non-null page to ProcessPageValue overrides that store
 * samples through RecordValue. The timer reopens a closed channel, falls back to Connecting when
 * pages stop for more than five seconds, runs the pending page requests and promotes the status to
 * Connected once CheckConnectedState holds. Release undoes this setup: timer, subscription,
 * channel, requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Device connected over one ANT slave channel. Receives the ANT+ data pages of its device profile,
    /// parses them by <see cref="AntPlusPageFactory"/> and hands them to <see cref="ProcessPageValue"/>.
    /// </summary>
    public abstract class AntDevice : BaseDevice
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Debug output needs both the NLog debug level and one of the two config switches; it is
        /// evaluated on every access.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        protected static bool Info => log.IsInfoEnabled;

        /// <summary>
        /// No page received for this time means the channel lost the master and searches again.
        /// </summary>
        private static readonly TimeSpan DataTimeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Used as both due time and period, so the first callback comes one second after
        /// construction.
        /// </summary>
        private const int TimerPeriodMs = 1000;

        private readonly IAntHwInterface hwInterface;
        private readonly ChannelConfiguration channelConfiguration;
        /// <summary>
        /// Latest sample per attribute; each RecordValue overwrites the entry, so CurrentValues
        /// holds at most one sample per attribute.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();
        /// <summary>
        /// Pending page requests; each timer tick calls Process on every one and removes those that
        /// return true.
        /// </summary>
        private readonly List<RequestPageCommandWrapper> pageRequests = new List<RequestPageCommandWrapper>();

        /// <summary>
        /// Set to null in Release so a callback that still arrives afterwards returns at once.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// True only between a successful OpenChannel and a CloseChannel or a non-ready ANT state.
        /// </summary>
        private bool channelOpened;
        /// <summary>
        /// Null until the first page after opening; CheckConnectedState and the timeout check both
        /// require a value.
        /// </summary>
        private TimeSpan? lastDataTime;

        public AntChannelId ChannelId { get; }

        public override CommandType SupportedCommands => CommandType.RequestAntPage;

        public override IEnumerable<TrainingSample> CurrentValues => values.Values;

        #region LifeCycle

        protected AntDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger = null)
            : base(info, settings, messenger)
        {
            this.hwInterface = hwInterface ?? throw new ArgumentNullException(nameof(hwInterface));
            // The channel id is parsed from the device address, so the address must be in the form
            // AntChannelId.FromString accepts.
            ChannelId = AntChannelId.FromString(info.Address);
            channelConfiguration = new ChannelConfiguration(ChannelId);

            // Subscribing before the first open attempt means a later Ready state still reopens
            // the channel.
            hwInterface.AntStateChangedEvent += HwInterfaceOnAntStateChangedEvent;
            OpenChannelIfPossible();

            timer = new Timer(new UITimerCallbackMonitor(TimerCallback), null, TimerPeriodMs, TimerPeriodMs);
        }

        protected internal override void Release()
        {
            // A device already Released is left as is, so repeated Release calls do nothing.
            if (ConnectionStatus == DeviceConnectionStatus.Released)
            {
                return;
            }

            // The timer goes first and is nulled so a queued callback sees null and exits instead
            // of reopening the channel.
            timer?.Dispose();
            timer = null;

            hwInterface.AntStateChangedEvent -= HwInterfaceOnAntStateChangedEvent;
            CloseChannel();
            pageRequests.Clear();

            if (Debug)
            {
                log.Debug($"Device {ChannelId} released");
            }

            base.Release();
        }

        #endregion

        #region Channel

        private void OpenChannelIfPossible()
        {
            if (channelOpened || hwInterface.IsDisposed)
            {
                return;
            }

            // Only Ready and ReadyNoChannelAvailable allow opening; otherwise the status becomes
            // Disconnected and the Ready event or the next timer tick retries.
            if (hwInterface.AntState != AntState.Ready && hwInterface.AntState != AntState.ReadyNoChannelAvailable)
            {
                ConnectionStatus = DeviceConnectionStatus.Disconnected;
                return;
            }

            // DataReceived is registered here as the channel's data callback.
            channelOpened = hwInterface.OpenChannel(channelConfiguration, DataReceived);
            if (channelOpened)
            {
                ConnectionStatus = DeviceConnectionStatus.Connecting;
            }
            else if (ConnectionStatus != DeviceConnectionStatus.Failed)
            {
                // Reached only when the status is not already Failed, so a timer retry that keeps
                // failing every second does not repeat the warning.
                log.Warn($"Unable to open channel: {channelConfiguration}");
                ConnectionStatus = DeviceConnectionStatus.Failed;
            }
        }

        private void CloseChannel()
        {
            if (!channelOpened)
            {
                return;
            }

            // Local state is reset before the hardware call, and also when the interface is
            // disposed and the call is skipped.
            channelOpened = false;
            lastDataTime = null;
            if (!hwInterface.IsDisposed)
            {
                hwInterface.CloseChannel(channelConfiguration);
            }
        }

        private void HwInterfaceOnAntStateChangedEvent(IAntHwInterface sender, AntState state)
        {
            switch (state)
            {
                case AntState.Ready:
                    OpenChannelIfPossible();
                    break;
                // This state keeps an already open channel open and changes nothing.
                case AntState.ReadyNoChannelAvailable:
                    break;
                default:
                    // The channel is treated as lost without calling CloseChannel; the timer or
                    // the next Ready state opens it again.
                    channelOpened = false;
                    lastDataTime = null;
                    ConnectionStatus = DeviceConnectionStatus.Disconnected;
                    break;
            }
        }

        private void DataReceived(IAntHwInterface sender, ChannelConfiguration config, byte[] data)
        {
            // Payloads arriving after release, or carrying another channel id, are dropped.
            if (ConnectionStatus == DeviceConnectionStatus.Released || !ChannelId.Equals(config.ChannelId))
            {
                return;
            }

            // Stamped before parsing, so unparsable or ignored pages still count as data for the
            // timeout and the connected check.
            lastDataTime = Clock.Now;

            BasePageValue page;
            try
            {
                page = AntPlusPageFactory.ParsePage(ChannelId.DeviceTypeId, data);
            }
            catch (ArgumentException e)
            {
                // Logged once per app for each channel id and page number in byte 0; the page is
                // dropped and the connected check is skipped for it.
                log.OncePerApp("AntDevice.ParsePage", ChannelId, data[0])?.Warn(e, $"Device {ChannelId}: {e.Message}, {data.ToHexString()}");
                return;
            }

            // Null means a page this device does not use.
            if (page != null)
            {
                ProcessPageValue(page);
            }

            CheckAndSetConnectedState();
        }

        private void TimerCallback(object state)
        {
            if (timer == null)
            {
                return;
            }

            // A closed channel only gets an open attempt on this tick.
            if (!channelOpened)
            {
                OpenChannelIfPossible();
                return;
            }

            // No data since opening, or the last page is older than five seconds: the status
            // becomes Connecting and the page requests wait.
            if (!lastDataTime.HasValue || Clock.Now - lastDataTime.Value > DataTimeout)
            {
                // master lost, channel is searching again
                ConnectionStatus = DeviceConnectionStatus.Connecting;
                return;
            }

            pageRequests.RemoveAll(request => request.Process());
            CheckAndSetConnectedState();
        }

        #endregion

        #region Connection

        private void CheckAndSetConnectedState()
        {
            // The transition is logged and set only once; further passes while Connected do
            // nothing.
            if (ConnectionStatus != DeviceConnectionStatus.Connected && CheckConnectedState())
            {
                if (Info)
                {
                    log.Info($"Device {ChannelId} connected");
                }

                ConnectionStatus = DeviceConnectionStatus.Connected;
            }
        }

        /// <summary>
        /// Device is connected when data pages come and all the page requests required to connect are finished.
        /// </summary>
        protected virtual bool CheckConnectedState()
        {
            // With a RequiredToConnect request still unfinished, the device stays Connecting even
            // while pages arrive.
            return channelOpened && lastDataTime.HasValue && pageRequests.Where(request => request.RequiredToConnect).All(request => request.IsFinished);
        }

        #endregion

        #region Pages

        protected void AddPageRequestCommand(RequestPageCommandWrapper request)
        {
            // Requests added here are driven by the timer; those flagged RequiredToConnect hold
            // back the Connected status until finished.
            pageRequests.Add(request);
        }

        /// <summary>
        /// Processes a received page. Handles the ANT+ common pages 0x50 and 0x51 (manufacturer and product information).
        /// </summary>
        protected virtual void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                case ManufacturerIdentificationPageValue manufacturerPage:
                    var identification = new ModelIdentification
                    {
                        RawManufacturerId = manufacturerPage.RawManufacturerId,
                        RawModelNumber = manufacturerPage.RawModelNumber,
                        RawHwRevision = manufacturerPage.RawHwRevision
                    };
                    SetIdentification(identification);
                    break;
                case ProductInformationPageValue productPage:
                    // The software revision is overwritten by every 0x51 page, the serial only
                    // when the page carries one.
                    DeviceHwData.SwRevision = productPage.SwRevision;
                    if (productPage.SerialNumber.HasValue)
                    {
                        DeviceHwData.Serial = productPage.SerialNumber.Value.ToString();
                    }

                    break;
            }
        }

        /// <summary>
        /// Sets manufacturer, model and hardware revision and renames the device by them.
        /// </summary>
        protected void SetIdentification(ModelIdentification identification)
        {
            // Names come from ManufacturerIdentificationExtension and are null for unknown ids.
            DeviceHwData.Manufacturer = identification.Manufacturer();
            DeviceHwData.Model = identification.Model();
            DeviceHwData.HwRevision = identification.HwRevision();
            UpdateDeviceInfo();
        }

        private void UpdateDeviceInfo()
        {
            var name = AntDeviceInfoHelper.ComposeName(DeviceHwData.Model, DeviceHwData.Manufacturer, ChannelId.DeviceNumber);
            // The DeviceInfo is rebuilt only when the composed name or the manufacturer changed,
            // not on every repeated 0x50 page.
            if (name == DeviceInfo.Name && DeviceHwData.Manufacturer == DeviceInfo.Manufacturer)
            {
                return;
            }

            // The new DeviceInfo keeps interface, channel id, attributes and source types; only
            // name and manufacturer change.
            DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
                .Name(name)
                .Manufacturer(DeviceHwData.Manufacturer)
                .AddAttributes(DeviceInfo.SupportedAttributes)
                .AddSourceTypes(DeviceInfo.SupportedSourceTypes)
                .Build();
        }

        #endregion

        #region Samples

        public override TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            // An attribute never recorded gives the default of GetValueOrDefault.
            return values.GetValueOrDefault(attribute);
        }

        protected void RecordValue(SydenorAttribute type, double value)
        {
            // Stamped with Clock.Now, the clock TrainingSampleValidator compares against its
            // five-second age limit.
            var sample = new TrainingSample(type, value, Clock.Now);
            values[type] = sample;

            sampleChanged?.Call(this, sample);
        }

        #endregion

        #region Commands

        public override bool SendCommand(Command command)
        {
            switch (command.Type)
            {
                case CommandType.RequestAntPage:
                    // The parameters must be the raw page bytes; anything else fails the length
                    // check below.
                    return SendAcknowledgedData(command, command.Parameters as byte[]);
                default:
                    command.InvokeAction(CommandResponseCode.NotSupported);
                    return false;
            }
        }

        /// <summary>
        /// Sends a page to the device and answers the command by the result.
        /// </summary>
        protected bool SendAcknowledgedData(Command command, byte[] data)
        {
            // An ANT acknowledged payload is eight bytes; null or another length is answered
            // InvalidParameter without sending.
            if (data == null || data.Length != 8)
            {
                command.InvokeAction(CommandResponseCode.InvalidParameter);
                return false;
            }

            if (!SendAcknowledgedData(data))
            {
                if (Debug)
                {
                    log.Debug($"Device {ChannelId}: unable to send {command.Type}, {data.ToHexString()}");
                }

                command.InvokeAction(CommandResponseCode.OperationFailed);
                return false;
            }

            command.InvokeSuccessAction();
            return true;
        }

        /// <summary>
        /// Sends a page to the device.
        /// </summary>
        protected bool SendAcknowledgedData(byte[] data)
        {
            // Returns false without touching the hardware while the channel is not open.
            return channelOpened && hwInterface.SendAcknowledgedData(channelConfiguration, data);
        }

        #endregion
    }
}
