/*
 * Presents the trainer hardware as a BaseDevice. The constructor subscribes to the hardware data
 * event and marks the device Connected. Each pushed reading is then stored per attribute as a
 * timestamped TrainingSample and announced. Commands are checked and forwarded to the hardware.
 * Resistance sends are deduplicated: a target power or simulation set goes out only when it
 * differs from the last one sent or the last send is older than three seconds. Release
 * unsubscribes and stops training.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Commands.Extensions;
using Sydenor.Backend.Device.LorvaVo.HwInterface;
using Sydenor.Backend.Device.LorvaVo.HwInterface.Simulator;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils.IO;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Device.LorvaVo
{
	/// <summary>
	/// Bundles the four simulation inputs into one value, so a new simulation set can be compared
	/// with the one last sent.
	/// </summary>
	public class SimModeParams : BaseParams
	{
		public double Slope { get; }
		public double RollingResistanceCoefficient { get; }
		public double WindResistanceCoefficient { get; }
		public double Weight { get; }

		/// <summary>
		/// Takes slope and wind coefficient from the command, and rolling resistance and user
		/// weight from the environment.
		/// </summary>
		public SimModeParams([NotNull] SimModeParameters parameters, [NotNull] IDeviceEnvironment environment) :
				this(parameters.Slope, environment.RollingResistanceCoefficient,
					parameters.WindResistanceCoefficient, environment.UserWeight)
		{
		}

		public SimModeParams(double slope, double rollingResistanceCoefficient,
				double windResistanceCoefficient, double weight)
		{
			Slope = slope;
			RollingResistanceCoefficient = rollingResistanceCoefficient;
			WindResistanceCoefficient = windResistanceCoefficient;
			Weight = weight;
		}

		/// <summary>
		/// Writes the four doubles in a fixed order: slope, rolling, wind, weight.
		/// </summary>
		protected override byte[] GenerateBytes()
		{
			MemoryStreamWriter s = new MemoryStreamWriter();
			s.Write(Slope);
			s.Write(RollingResistanceCoefficient);
			s.Write(WindResistanceCoefficient);
			s.Write(Weight);
			return s.GetBytes();
		}

		/// <summary>
		/// Combines the four hashes with the usual multiply-by-397 and XOR pattern, so equal
		/// parameter sets hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return (((Slope.GetHashCode() * 397) ^ RollingResistanceCoefficient.GetHashCode()) * 397 ^
				WindResistanceCoefficient.GetHashCode()) * 397 ^ Weight.GetHashCode();
		}
	}

	public class LorvaVoDevice : BaseDevice
	{
		private static readonly NLogger log = SydenorLogger.GetLogger();

		private static bool Debug => log.IsDebugEnabled && AppConfig.DebugTgAdapter;
		private static bool Info => log.IsInfoEnabled;

		/// <summary>
		/// Resend window: a resistance value equal to the last one is sent again once more than
		/// three seconds have passed since the last send.
		/// </summary>
		private static TimeSpan PreventIdleTimeSpan { get; } = TimeSpan.FromSeconds(3.0);

		/// <summary>
		/// Null until the first resistance send. Power sends and simulation sends share it.
		/// </summary>
		private TimeSpan? lastResistanceSend;

		private readonly Dictionary<SydenorAttribute, TrainingSample> values =
			new Dictionary<SydenorAttribute, TrainingSample>();

		private readonly CommandType supportedCommands;

		/// <summary>
		/// After any send, only one of these two is non-null, because setting power clears the
		/// simulation value and vice versa. Switching modes therefore always forces a send.
		/// </summary>
		private int? powerOnDevice;
		private SimModeParams simModeParamsOnDevice;

		private readonly ITgHwInterface hwInterface;

		public LorvaVoDevice(
				DeviceInfo info,
				IDeviceEnvironment settings,
				ITgHwInterface hwInterface,
				IEventAggregator messenger = null
		) : base(info, settings, messenger)
		{
			if (hwInterface == null) throw new ArgumentNullException("hwInterface");

			this.hwInterface = hwInterface;
			supportedCommands |= CommandType.SetTargetPower | CommandType.SetSimParameters |
				CommandType.StartTraining | CommandType.PauseTraining | CommandType.ResumeTraining |
				CommandType.StopTraining;

			// The device is Connected as soon as it is built. ConnectIfPossible does nothing
			// unless the status is Disconnected.
			ConnectIfPossible();

			if (Debug)
				log.Debug("LorvaVoDevice created");
		}

		/* DeviceBase ****************************************************************************/

		public override IEnumerable<TrainingSample> CurrentValues =>
			SupportedAttributes.Select(x => CurrentValue(x)).Where(x => x != null);

		public override TrainingSample CurrentValue(SydenorAttribute attribute)
		{
			return values.GetValueOrDefault(attribute);
		}

		public override CommandType SupportedCommands => supportedCommands;

		protected internal override void Release()
		{
			Disconnect();
			base.Release();
		}

		/* Specifics *****************************************************************************/

		private void Disconnect()
		{
			// Once the status is Disconnected or Released, a repeated Disconnect or Release does
			// nothing.
			if (ConnectionStatus == DeviceConnectionStatus.Disconnected ||
					ConnectionStatus == DeviceConnectionStatus.Released) return;

			ConnectionStatus = DeviceConnectionStatus.Disconnected;
			hwInterface.DataChangedEvent -= OnDataChangedEvent;

			hwInterface.StopTraining();
		}

		private bool CheckDeviceCanSendCommand(Command command)
		{
			CommandType t = command.Type;

			if (ConnectionStatus != DeviceConnectionStatus.Connected)
			{
				log.Warn($"Trying to send command {t}, device not ready. " +
						"Device: LorvaVoDevice " +
						$"State: {ConnectionStatus}");
				return false;
			}

			if (!SupportsCommands(t))
			{
				log.Warn($"Trying to send command {t}, command not supported. " +
					"Device: LorvaVoDevice " +
					$"Supported commands: {SupportedCommands.ToLogString()}");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false when the device is not Connected or the command type is missing from
		/// supportedCommands. It also returns false when the parameter has the wrong type.
		/// Otherwise it dispatches the command.
		/// </summary>
		public override bool SendCommand(Command command)
		{
			if (!CheckDeviceCanSendCommand(command))
			{
				log.Error($"Command can not be send {command.Type}");
				return false;
			}

			switch (command.Type)
			{
				case CommandType.SetTargetPower: return SetTargetPower(command);

				case CommandType.SetSimParameters: return SetTargetSim(command);

				case CommandType.StartTraining: hwInterface.StartTraining(); return true;
				case CommandType.PauseTraining: hwInterface.PauseTraining(); return true;
				case CommandType.ResumeTraining: hwInterface.ResumeTraining(); return true;
				case CommandType.StopTraining: hwInterface.StopTraining(); return true;
			}

			return false;
		}

		public void TrySetSimulatorPowerSeed(int seed)
		{
			if (hwInterface is TgSimulatorHwInterface simulator)
			{
				simulator.PowerSeed = seed;
			}
		}

		/// <summary>
		/// Example: SetTargetPower(200) twice within three seconds sends to the hardware once, but
		/// both calls invoke the success action with 200.
		/// </summary>
		private bool SetTargetPower([NotNull] Command command)
		{
			if (command.GetTypedParam(out int p))
			{
				if (NeedsSendResistance(powerOnDevice, p))
				{
					if (Debug)
						log.Debug($"Setting power: {p}");

					hwInterface.SetPower(p);
					powerOnDevice = p;
					simModeParamsOnDevice = null;

					lastResistanceSend = Clock.Now;
				}

				command.InvokeSuccessAction(p);
				return true;
			}

			WarnCommandParamMismatch(command, typeof(int));
			return false;
		}

		private bool SetTargetSim([NotNull] Command command)
		{
			if (command.GetTypedParam(out SimModeParameters p))
			{
				SimModeParams simModeParams = new SimModeParams(p, Settings);
				if (NeedsSendResistance(simModeParamsOnDevice, simModeParams))
				{
					if (Debug)
						log.Debug($"Setting slope: {p.Slope}");

					// The argument order matches SetSimulation(slope, cwr, crr, weight): the wind
					// coefficient comes before the rolling coefficient, the reverse of the
					// SimModeParams order.
					hwInterface.SetSimulation(
						p.Slope,
						p.WindResistanceCoefficient,
						Settings.RollingResistanceCoefficient,
						Settings.UserWeight);
					powerOnDevice = null;
					simModeParamsOnDevice = simModeParams;

					lastResistanceSend = Clock.Now;
				}

				// don't use p for callback; return the values last sent to the device
				command.InvokeSuccessAction(new SimModeParameters(
					simModeParamsOnDevice.Slope, simModeParamsOnDevice.WindResistanceCoefficient));

				return true;
			}

			WarnCommandParamMismatch(command, typeof(SimModeParameters));
			return false;
		}

		private void WarnCommandParamMismatch([NotNull] Command command, [NotNull] Type expectedParamType)
		{
			// Logged through OncePerApp, keyed on device name, command type and expected type. The
			// null-conditional skips the warning whenever that call returns null.
			log.OncePerApp("LorvaVoDevice", command.Type, expectedParamType, "mismatch")?
				.Warn($"Command {command.Type} parameter type mismatch, " +
				$"expected {expectedParamType} got {command.Parameters.GetType()}\n" +
				"LorvaVoDevice");
		}

		private void RecordValue(SydenorAttribute type, double value)
		{
			// Overwrites the previous sample for the attribute, so CurrentValue always returns the
			// latest one.
			TrainingSample sample = new TrainingSample(type, value, Clock.Now);
			values[type] = sample;
			sampleChanged?.Call(this, sample);
		}

		/// <summary>
		/// Generic so that int? power and SimModeParams share one rule. Example: 200 W sent at 10.0
		/// s and 200 W again at 12.0 s gives 2 s, not over 3 s, and an equal value, so it returns
		/// false. At 13.5 s it returns true.
		/// </summary>
		private bool NeedsSendResistance<T>(T actual, T newValue)
		{
			if (actual == null || !lastResistanceSend.HasValue)
				return true;

			return (Clock.Now - lastResistanceSend.Value) > PreventIdleTimeSpan ||
				actual.Equals(newValue) == false;
		}

		private void ConnectIfPossible()
		{
			if (ConnectionStatus != DeviceConnectionStatus.Disconnected) return;

			ConnectionStatus = DeviceConnectionStatus.Connecting;

			hwInterface.DataChangedEvent += OnDataChangedEvent;
			ConnectionStatus = DeviceConnectionStatus.Connected;
		}

		private void OnDataChangedEvent(ITgHwInterface source, int power, int cadence, int hr, double speed)
		{
			if (Debug)
				log.Debug("DataChanged");

			// The integer readings are widened to double for the samples.
			RecordValue(SydenorAttribute.Power, power);
			RecordValue(SydenorAttribute.Cadence, cadence);
			RecordValue(SydenorAttribute.Speed, speed);
			RecordValue(SydenorAttribute.HeartRate, hr);
		}
	}
}
