/*
 * Simulates a sensor device that keeps one TrainingSample per supported attribute and, on a
 * one-second timer, replaces each with a bounded random step from its previous value. Connect and
 * Disconnect only set the connection status. Each tick then moves a device that is not
 * disconnected to Connected or back to Connecting, based on its SignalStrength, which the
 * simulator adapter in this document changes on its own timer. SendCommand answers three roll-down
 * calibration queries from private fields, and CreateHwInfo fills the hardware data fields one by
 * one after delays.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Calibration;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils.Threading;
using PeldaRia.Logging;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using PeldaRia.Maths;
using PeldaRia.Utils.Clocks;
using Caliburn.Micro;
// ReSharper disable ClassNeverInstantiated.Global

namespace Sydenor.Backend.Device.Simulator
{
    public class SimulatorDevice : BaseDevice
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        /// <summary>
        /// Evaluated once when the class is initialised, so later changes to the log level or the
        /// AppConfig flag do not switch debug output here.
        /// </summary>
        private static readonly bool debug = log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;

        private Timer timer;
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();
        private readonly Random randomGenerator;

        /// <summary>
        /// Centre of the simulated power band: power stays within PowerSeed ± 30, floored at 0, and
        /// a value of 0 or less pins every attribute except heart rate to its default.
        /// </summary>
        public int PowerSeed { get; set; }

        /// <summary>
        /// Selects the speed model in UpdateAttributeValue; within this class it only changes from
        /// InProgress to Success, when the simulated speed drops below 0.1.
        /// </summary>
        private RollDownCalibrationStatus calibrationStatus = RollDownCalibrationStatus.NotCalibrated;
        private KeepSpeedCalibrationParameters calibrationParams = new KeepSpeedCalibrationParameters(10, 15, TimeSpan.FromSeconds(10));

        /// <summary>
        /// Creates new simulated device.
        /// </summary>
        /// <param name="info">Device info.</param>
        /// <param name="settings">Provider of device environment settings.</param>
        /// <param name="messenger">Provider of MVVM messaging.</param>
        /// <param name="supportedCommands">Tye of commands supported by this device.</param>
        /// <param name="powerSeed">Simulated power seed.</param>
        public SimulatorDevice(DeviceInfo info, IDeviceEnvironment settings, IEventAggregator messenger = null, CommandType supportedCommands = CommandType.None, int powerSeed = 150)
            : base(info, settings, messenger)
        {
            PowerSeed = powerSeed;
            // Seeds a default sample for each supported attribute, so CurrentValue returns a
            // sample before the first tick and the first random step starts from the default.
            foreach (var attr in DeviceInfo.SupportedAttributes)
            {
                RecordValue(attr, attr.DefaultValue());
            }

            // First tick after 2000 ms, then every 1000 ms; the delay also means the first tick
            // comes after randomGenerator is assigned below.
            timer = new Timer((TimerCallback) new UITimerCallbackMonitor(TimerCallback), null, 2000, 1000);
            randomGenerator = new Random();

            CreateHwInfo();

            SupportedCommands = supportedCommands;
            // A new device starts disconnected, and the timer produces no values until Connect is
            // called.
            ConnectionStatus = DeviceConnectionStatus.Disconnected;
        }

        /// <inheritdoc />
        public override bool SendCommand(Command command)
        {
            if (command == null)
            {
                log.Error("Unable to invoke null command");
                return false;
            }

            // Unsupported commands still get their callback, with NotSupported and a null payload,
            // before false is returned.
            if (!SupportsCommands(command.Type))
            {
                command.Action?.Invoke(new CommandResponseStatus(command.Type, CommandResponseCode.NotSupported), null);
                return false;
            }

            switch (command.Type)
            {
                case CommandType.GetRollDownCalibrationStatus:
                    command.InvokeAction(CommandResponseCode.Success, calibrationStatus);
                    return true;

                case CommandType.GetRollDownCalibrationParameters:
                    command.InvokeAction(CommandResponseCode.Success, calibrationParams);
                    return true;

                case CommandType.GetRollDownCalibrationType:
                    command.InvokeAction(CommandResponseCode.Success, RollDownCalibrationType.KeepSpeed);
                    return true;
            }

            // Supported commands other than the three calibration queries return false without
            // invoking the callback.
            return false;
        }

        public override IEnumerable<TrainingSample> CurrentValues => values.Values;

        protected internal override void Release()
        {
            timer.Dispose();
            // Nulling the timer lets a callback already in flight see the release and return
            // without recording values.
            timer = null;

            if (debug)
            {
                log.Debug("Device " + Name + " [" + DeviceInfo.Address + "] destroyed!");
            }

            base.Release();
        }

        public override TrainingSample CurrentValue(SydenorAttribute attribute)
        {
            // Returns the default value, not an exception, for an attribute with no recorded
            // sample.
            return values.GetValueOrDefault(attribute);
        }

        public override CommandType SupportedCommands { get; }

        public void Connect()
        {
            // Only a request: the next timer tick chooses between Connecting and Connected from
            // the signal strength.
            ConnectionStatus = DeviceConnectionStatus.Connecting;
        }

        public void Disconnect()
        {
            ConnectionStatus = DeviceConnectionStatus.Disconnected;
        }

        private void TimerCallback(object state)
        {
            if (timer == null)
            {
                return;
            }

            if (ConnectionStatus == DeviceConnectionStatus.Disconnected)
            {
                return;
            }

            // An invalid or non-positive signal strength keeps the device in Connecting and skips
            // value generation for this tick.
            if (!SignalStrength.IsValid(SignalStrength) || SignalStrength!.Value <= 0)
            {
                ConnectionStatus = DeviceConnectionStatus.Connecting;
                return;
            }

            ConnectionStatus = DeviceConnectionStatus.Connected;

            foreach (var attr in DeviceInfo.SupportedAttributes)
            {
                RecordValue(attr, UpdateAttributeValue(attr));
            }
        }

        private double UpdateAttributeValue(SydenorAttribute attr)
        {
            // Continues the random walk from the last sample; a missing sample or NaN restarts it
            // from 0.
            var value = CurrentValue(attr)?.Value ?? 0;

            if (double.IsNaN(value))
            {
                value = 0;
            }

            if (attr == SydenorAttribute.HeartRate)
            {
                // Random.Next excludes its upper bound, so the step is -3 to +3; heart rate
                // ignores PowerSeed.
                value = VTMath.Clamp(value + randomGenerator.Next(-3, 4), 70, 210);
                return value;
            }

            if (PowerSeed <= 0)
            {
                value = attr.DefaultValue();
                return value;
            }

            switch (attr)
            {
                case SydenorAttribute.Power:
                    // The step is -10 to +8. With PowerSeed 150 the band is 120 to 180, so a
                    // current value of 0 is lifted to 120 on this tick.
                    value = VTMath.Clamp(value + randomGenerator.Next(-10, 9), Math.Max(0, PowerSeed - 30), PowerSeed + 30);
                    break;
                case SydenorAttribute.Cadence:
                    value = VTMath.Clamp(value + randomGenerator.Next(-3, 4), 40, 70);
                    break;
                case SydenorAttribute.Speed:
                    switch (calibrationStatus)
                    {
                        case RollDownCalibrationStatus.WarmUp:
                            // Inside the required band the step is -1 or 0 and the value stays
                            // inside it; outside the band the step is -1 to +2, kept within 3 to
                            // 15.
                            if (calibrationParams.RequiredSpeedMin <= value && value <= calibrationParams.RequiredSpeedMax)
                            {
                                value = VTMath.Clamp(value + randomGenerator.Next(-1, 1), calibrationParams.RequiredSpeedMin, calibrationParams.RequiredSpeedMax);
                            }
                            else
                            {
                                value = VTMath.Clamp(value + randomGenerator.Next(-1, 3), 3, 15);
                            }
                            break;

                        case RollDownCalibrationStatus.Initializing:
                            value = VTMath.Clamp(value + randomGenerator.Next(-1, 1), calibrationParams.RequiredSpeedMin, calibrationParams.RequiredSpeedMax);
                            break;

                        // Speed falls by 1 or 2 per tick, floored at 0; once it is below 0.1 it is
                        // set to 0 and calibration reports Success.
                        case RollDownCalibrationStatus.InProgress:
                            const double epsilon = 0.1;
                            if (value < epsilon)
                            {
                                value = 0;
                                calibrationStatus = RollDownCalibrationStatus.Success;
                            }
                            else
                            {
                                value = VTMath.Clamp(value + randomGenerator.Next(-2, 0), 0, calibrationParams.RequiredSpeedMax);
                            }
                            break;

                        default:
                            if (DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.RunningSpeed))
                            {
                                const double velocityMultiplicator = 0.02;
                                // Running speed is walked on a scaled axis: value / 0.02 is
                                // stepped and clamped like power, then scaled back, so with
                                // PowerSeed 150 the speed stays between 2.4 and 3.6.
                                value = velocityMultiplicator * VTMath.Clamp(value / velocityMultiplicator + randomGenerator.Next(-10, 9), Math.Max(0, PowerSeed - 30), PowerSeed + 30);
                            }
                            else
                            {
                                value = VTMath.Clamp(value + randomGenerator.Next(-2, 3), 3, 15);
                            }
                            break;
                    }

                    break;
                case SydenorAttribute.PowerBalance:
                    value = VTMath.Clamp(value + randomGenerator.Next(-3, 4), 30, 70);
                    break;
                default:
                    // Attributes without a model keep their current value, or 0 if none was
                    // recorded.
                    return value;
            }

            return value;
        }

        private void RecordValue(SydenorAttribute type, double value)
        {
            var sample = new TrainingSample(type, value, Clock.Now);
            values[type] = sample;

            // Passes this device and the new sample to sampleChanged, if it is set.
            sampleChanged?.Call(new object[] { this, sample });
        }

        // Simulates device info download
        private async void CreateHwInfo()
        {
            // As async void, this runs without the constructor waiting. The first field is set
            // about 5 s after creation, then one every 2 s, the last about 17 s in.
            await Task.Delay(TimeSpan.FromSeconds(5)); DeviceHwData.Manufacturer = "Sydenor Hw Division";
            await Task.Delay(TimeSpan.FromSeconds(2)); DeviceHwData.Location = "Vimperk";
            await Task.Delay(TimeSpan.FromSeconds(2)); DeviceHwData.Serial = "13579";
            await Task.Delay(TimeSpan.FromSeconds(2)); DeviceHwData.Model = "Sydenor Simulator";
            await Task.Delay(TimeSpan.FromSeconds(2)); DeviceHwData.SwRevision = "0.9.9 alfa";
            await Task.Delay(TimeSpan.FromSeconds(2)); DeviceHwData.HwRevision = "0.0.1 beta";
            await Task.Delay(TimeSpan.FromSeconds(2)); DeviceHwData.FwRevision = "1.2.3";
        }
    }
}
