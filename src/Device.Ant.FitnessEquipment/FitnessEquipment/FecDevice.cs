/*
 * Drives an FE-C trainer. Incoming pages update power, cadence, speed and heart rate and record
 * them. A capabilities request set up at construction decides which control commands the trainer
 * accepts. SupportedCommands adds feCommands to the base set; feCommands stays None until the
 * capabilities page arrives, or until the request fails after its retries, in which case both
 * controls are assumed. Target power goes out as one acknowledged packet. Simulation sends the
 * user configuration (only when it changed), then slope, then wind.
 */
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Tacx;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    /// <summary>
    /// ANT+ FE-C smart trainer: reads power, cadence, speed and heart rate, sets target power or simulation (track and wind resistance).
    /// </summary>
    public class FecDevice : AntDevice
    {
        private static readonly AiUnity.NLog.Core.NLogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Five requests instead of the default three before the fallback to assuming all controls.
        /// </summary>
        private const int RequestPageRetries = 5;

        /// <summary>
        /// Logs only when the logger has debug enabled and one of the two config switches is on.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        /// <summary>
        /// Set by the capabilities page; the request wrapper's isReceived check reads it to stop
        /// resending.
        /// </summary>
        private bool capabilitiesRead;
        /// <summary>
        /// Starts as None, so SetTargetPower and SetSimParameters are not offered before the
        /// capabilities are known or the request has failed.
        /// </summary>
        private CommandType feCommands = CommandType.None;
        /// <summary>
        /// Last user configuration the trainer acknowledged; SendSimParameters compares against it
        /// to skip resending an unchanged configuration.
        /// </summary>
        private UserConfigurationParams userConfigurationOnDevice;

        public double Power { get; private set; }
        public double Cadence { get; private set; }
        public double Speed { get; private set; }
        public double HeartRate { get; private set; }

        public override CommandType SupportedCommands => base.SupportedCommands | feCommands;

        #region LifeCycle

        public FecDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger = null) :
            base(info, settings, hwInterface, messenger)
        {
            // Registered at construction. requiredToConnect keeps its default true, so the device
            // connects only after this request has finished, whether the page arrived or it
            // failed.
            AddPageRequestCommand(new RequestPageCommandWrapper(this,
                CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(FePage.FeCapabilitiesPage0X36)),
                () => capabilitiesRead,
                () =>
                {
                    if (Debug)
                    {
                        Log.Debug($"Unable to request page: {FePage.FeCapabilitiesPage0X36} on device {ChannelId}, all controls should be supported");
                    }

                    // FE-C trainers are controllable, even if some do not answer the capabilities request
                    feCommands = CommandType.SetTargetPower | CommandType.SetSimParameters;
                }, retriesCount: RequestPageRetries)
            );
        }

        #endregion

        /// <summary>
        /// Pages are handled by type. Fields that arrive as null (invalid on the wire) leave the
        /// previous property value and its record untouched.
        /// </summary>
        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                case GeneralFeDataPageValue generalFeDataPageValue:
                    if (generalFeDataPageValue.HeartRate != null)
                    {
                        HeartRate = generalFeDataPageValue.HeartRate.Value;
                        RecordValue(SydenorAttribute.HeartRate, HeartRate);
                    }

                    if (generalFeDataPageValue.Speed != null)
                    {
                        Speed = generalFeDataPageValue.Speed.Value;
                        RecordValue(SydenorAttribute.Speed, Speed);
                    }

                    break;
                case BikeTrainerFePageValue bikeTrainerFePageValue:
                    if (bikeTrainerFePageValue.InstantPower != null)
                    {
                        Power = bikeTrainerFePageValue.InstantPower.Value;
                        RecordValue(SydenorAttribute.Power, Power);
                    }

                    if (bikeTrainerFePageValue.Cadence != null)
                    {
                        Cadence = bikeTrainerFePageValue.Cadence.Value;
                        RecordValue(SydenorAttribute.Cadence, Cadence);
                    }

                    break;
                case FeCapabilitiesPageValue feCapabilitiesPageValue:
                    // Marking the page as read ends the pending request. feCommands is then
                    // rebuilt from the flags alone and replaces any fallback set earlier. For
                    // example, flags 0x06 give both commands and 0x02 gives only SetTargetPower.
                    capabilitiesRead = true;
                    var commands = CommandType.None;
                    if (feCapabilitiesPageValue.Capabilities.HasFlag(FeCapabilitiesFlags.TargetPowerSupport))
                    {
                        commands |= CommandType.SetTargetPower;
                    }

                    if (feCapabilitiesPageValue.Capabilities.HasFlag(FeCapabilitiesFlags.SimulationModeSupport))
                    {
                        commands |= CommandType.SetSimParameters;
                    }

                    feCommands = commands;
                    break;
                // Common identification pages go to the base class; any other page type is ignored
                // here.
                case ManufacturerIdentificationPageValue _:
                case ProductInformationPageValue _:
                    base.ProcessPageValue(pageValue);
                    break;
            }
        }

        #region Commands

        public override bool SendCommand(Command command)
        {
            switch (command.Type)
            {
                // Because of the when guards, control commands the trainer does not support fall
                // to the base implementation, as do all other command types.
                case CommandType.SetTargetPower when SupportsCommands(CommandType.SetTargetPower):
                    // A parameter that is not an int is answered with InvalidParameter, and
                    // nothing is sent.
                    if (!command.GetTypedParam(out int power))
                    {
                        command.InvokeAction(CommandResponseCode.InvalidParameter);
                        return false;
                    }

                    return SendAcknowledgedData(command, FeFactory.SetPowerPacket(new PowerParams(power)));

                case CommandType.SetSimParameters when SupportsCommands(CommandType.SetSimParameters):
                    if (!command.GetTypedParam(out SimModeParameters simParams))
                    {
                        command.InvokeAction(CommandResponseCode.InvalidParameter);
                        return false;
                    }

                    return SendSimParameters(command, simParams);

                default:
                    return base.SendCommand(command);
            }
        }

        /// <summary>
        /// Simulation needs the user configuration (weights, wheel) on the trainer, then track (slope) and wind resistance.
        /// </summary>
        private bool SendSimParameters(Command command, SimModeParameters simParams)
        {
            // Built from the current settings on every call, so changed weights or wheel values
            // are noticed.
            var userConfiguration = new UserConfigurationParams(Settings);
            if (!userConfiguration.Equals(userConfigurationOnDevice))
            {
                if (!SendAcknowledgedData(FeFactory.SetUserConfigurationPacket(userConfiguration)))
                {
                    command.InvokeAction(CommandResponseCode.OperationFailed);
                    return false;
                }

                // Stored only after a successful send, so a failed send is tried again on the next
                // simulation command.
                userConfigurationOnDevice = userConfiguration;
            }

            // A failed slope send reports OperationFailed and skips the wind packet.
            if (!SendAcknowledgedData(FeFactory.SetSlopePacket(new TrackParams(simParams, Settings))))
            {
                command.InvokeAction(CommandResponseCode.OperationFailed);
                return false;
            }

            // Only the wind send gets the command itself; the failures of earlier sends are
            // reported to it explicitly above.
            return SendAcknowledgedData(command, FeFactory.SetWindPacket(new WindParams(simParams, Settings)));
        }

        #endregion
    }
}
