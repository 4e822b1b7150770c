/*
 * Holds an ordered list of BLE service GUIDs for each kind of reading: bike cadence, speed, power
 * and controllable, run cadence, speed, power and controllable, plus heart rate. The static
 * constructor fills each list once. If the matching AppConfig entry is null or empty, it uses the
 * built-in default array; otherwise it hands the config value and its DeviceSourceType to
 * FromConfig. Callers look lists up by attribute and sport profile, or by source type, or fetch
 * the built-in defaults by source type. FromName turns a short text name into a service GUID, and
 * lists taken from config are written to the debug log after setup.
 */
using System;
using System.Linq;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Sydenor.Backend.Device.Ble.Extension;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ble
{
    public static partial class BleApiPriorities
    {
        /// <summary>
        /// Lookup keys for FromName are lowercase because FromName lowercases its input before the
        /// switch, so a key with capitals could never match.
        /// </summary>
        private const string FtmsPriorityString = "ftms";
        private const string HrmPriorityString = "hrm";
        private const string CscPriorityString = "csc";
        private const string RscPriorityString = "rsc";

        /// <summary>
        /// Two of these keys, power and allaria, resolve to the same CyclingPower service, and
        /// gymconnect resolves to a service that none of the default lists below contains.
        /// </summary>
        private const string CyclingPowerPriorityString = "power";
        private const string CycleOpsPriorityString = "cycleops";
        private const string ElitePriorityString = "elite";
        private const string GymConnectPriorityString = "gymconnect";
        private const string TacxPriorityString = "tacx";
        private const string LorvaVoPriorityString = "lorvavo";
        private const string AllariaPriorityString = "allaria";
        private const string WattbikeAtomPriorityString = "atom";
        private const string WattbikeAtomXPriorityString = "atomx";

        /// <summary>
        /// Built-in lists used when config gives no override, with each array kept in the order
        /// written. Static field initializers run before the static constructor body, so these are
        /// ready when it reads them.
        /// </summary>
        public static readonly Guid[] DefaultBikeCadencePriorities =
        {
            BleApi.Services.FitnessMachine,
            BleApi.Services.Csc,
            BleApi.Services.CyclingPower,
            BleApi.Services.TacxFec
        };

        /// <summary>
        /// CyclingPower comes last in this list but first in the bike power list below.
        /// </summary>
        public static readonly Guid[] DefaultBikeControllablePriorities =
        {
            BleApi.Services.LorvaVoSt,
            BleApi.Services.TacxFec,
            BleApi.Services.FitnessMachine,
            BleApi.Services.EliteTrainers,
            BleApi.Services.CycleOps,
            BleApi.Services.WattbikeAtom,
            BleApi.Services.WattbikeAtomX,
            BleApi.Services.CyclingPower
        };

        public static readonly Guid[] DefaultBikePowerPriorities =
        {
            BleApi.Services.CyclingPower,
            BleApi.Services.FitnessMachine,
            BleApi.Services.TacxFec
        };

        public static readonly Guid[] DefaultBikeSpeedPriorities =
        {
            BleApi.Services.FitnessMachine,
            BleApi.Services.TacxFec,
            BleApi.Services.Csc,
            BleApi.Services.CyclingPower
        };

        /// <summary>
        /// Heart rate may come from the dedicated heart rate service or from FitnessMachine, in
        /// that order.
        /// </summary>
        public static readonly Guid[] DefaultHeartRatePriorities =
        {
            BleApi.Services.HeartRate,
            BleApi.Services.FitnessMachine
        };

        public static readonly Guid[] DefaultRunCadencePriorities =
        {
            BleApi.Services.Rsc
        };

        public static readonly Guid[] DefaultRunSpeedPriorities =
        {
            BleApi.Services.Rsc
        };

        /// <summary>
        /// Empty by default, so running power and running controllable have no services unless
        /// config supplies them.
        /// </summary>
        public static readonly Guid[] DefaultRunPowerPriorities =
        {
        };

        public static readonly Guid[] DefaultRunControllablePriorities =
        {
        };

        /// <summary>
        /// Initialized before the static constructor body runs, which LogPriorities relies on.
        /// </summary>
        private static readonly NLogger log = SydenorLogger.GetLogger();

        static BleApiPriorities()
        {
            // When the config entry is null or empty, the property refers to the very same array
            // instance as the default, so GetPrioritiesForSourceType and
            // GetDefaultPrioritiesForType then return one shared object.
            BikeCadencePriorities = AppConfig.BleBikeCadencePriorities.IsNullOrEmpty()
                ? DefaultBikeCadencePriorities
                : FromConfig(AppConfig.BleBikeCadencePriorities, DeviceSourceType.CyclingCadence);

            BikeControllablePriorities = AppConfig.BleBikeControllablePriorities.IsNullOrEmpty()
                ? DefaultBikeControllablePriorities
                : FromConfig(AppConfig.BleBikeControllablePriorities, DeviceSourceType.CyclingControllable);

            BikePowerPriorities = AppConfig.BleBikePowerPriorities.IsNullOrEmpty()
                ? DefaultBikePowerPriorities
                : FromConfig(AppConfig.BleBikePowerPriorities, DeviceSourceType.CyclingPower);

            // Bike speed is parsed with the CyclingSpeedToPower source type, the same key
            // GetPrioritiesForSourceType uses for this list.
            BikeSpeedPriorities = AppConfig.BleBikeSpeedPriorities.IsNullOrEmpty()
                ? DefaultBikeSpeedPriorities
                : FromConfig(AppConfig.BleBikeSpeedPriorities, DeviceSourceType.CyclingSpeedToPower);

            HeartRatePriorities = AppConfig.BleHeartRatePriorities.IsNullOrEmpty()
                ? DefaultHeartRatePriorities
                : FromConfig(AppConfig.BleHeartRatePriorities, DeviceSourceType.HeartRate);

            RunCadencePriorities = AppConfig.BleRunCadencePriorities.IsNullOrEmpty()
                ? DefaultRunCadencePriorities
                : FromConfig(AppConfig.BleRunCadencePriorities, DeviceSourceType.RunningCadence);

            RunControllablePriorities = AppConfig.BleRunControllablePriorities.IsNullOrEmpty()
                ? DefaultRunControllablePriorities
                : FromConfig(AppConfig.BleRunControllablePriorities, DeviceSourceType.RunningControllable);

            RunPowerPriorities = AppConfig.BleRunPowerPriorities.IsNullOrEmpty()
                ? DefaultRunPowerPriorities
                : FromConfig(AppConfig.BleRunPowerPriorities, DeviceSourceType.RunningPower);

            RunSpeedPriorities = AppConfig.BleRunSpeedPriorities.IsNullOrEmpty()
                ? DefaultRunSpeedPriorities
                : FromConfig(AppConfig.BleRunSpeedPriorities, DeviceSourceType.RunningSpeed);

            // Runs last, after every property has been assigned, because it reads them.
            LogPriorities();
        }

        /// <summary>
        /// These get-only static properties are set just once, in the static constructor. AppConfig
        /// is read only when the class is first used, so later config changes do not reach them.
        /// </summary>
        public static Guid[] BikeCadencePriorities { get; }

        public static Guid[] BikeControllablePriorities { get; }

        public static Guid[] BikePowerPriorities { get; }

        public static Guid[] BikeSpeedPriorities { get; }

        public static Guid[] HeartRatePriorities { get; }

        public static Guid[] RunCadencePriorities { get; }

        public static Guid[] RunControllablePriorities { get; }

        public static Guid[] RunPowerPriorities { get; }

        public static Guid[] RunSpeedPriorities { get; }

        /// <summary>
        /// Evaluated on every access, and true only when both the logger's debug level and the BLE
        /// adapter debug flag are on.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugBleAdapter;

        /// <summary>
        /// Maps a short service name to its GUID, ignoring surrounding whitespace and letter case,
        /// and returns null for any name not listed. For example, " FTMS " trims and lowercases to
        /// ftms and yields FitnessMachine, while "hr" yields null. A null argument throws at Trim.
        /// </summary>
        public static Guid? FromName(string service)
        {
            var name = service.Trim().ToLower();
            switch (name)
            {
                case FtmsPriorityString:
                    return BleApi.Services.FitnessMachine;

                case CycleOpsPriorityString:
                    return BleApi.Services.CycleOps;

                case GymConnectPriorityString:
                    return BleApi.Services.GymConnect;

                case ElitePriorityString:
                    return BleApi.Services.EliteTrainers;

                case TacxPriorityString:
                    return BleApi.Services.TacxFec;

                case LorvaVoPriorityString:
                    return BleApi.Services.LorvaVoSt;

                case WattbikeAtomPriorityString:
                    return BleApi.Services.WattbikeAtom;

                case WattbikeAtomXPriorityString:
                    return BleApi.Services.WattbikeAtomX;

                case HrmPriorityString:
                    return BleApi.Services.HeartRate;

                case CscPriorityString:
                    return BleApi.Services.Csc;

                case RscPriorityString:
                    return BleApi.Services.Rsc;

                case CyclingPowerPriorityString:
                // Both names fall through to the same return.
                case AllariaPriorityString:
                    return BleApi.Services.CyclingPower;
            }

            return null;
        }

        /// <summary>
        /// Picks a list by attribute, and for power, speed and cadence also by sport profile:
        /// cycling gives the bike list, running gives the run list, and any other profile throws
        /// ArgumentOutOfRangeException. Heart rate ignores the profile, and any other attribute
        /// gets a fresh empty array. No attribute reaches the controllable lists.
        /// </summary>
        public static Guid[] GetPrioritiesForAttribute(SydenorAttribute type, SportProfile sportProfile)
        {
            switch (type)
            {
                case SydenorAttribute.Power:
                    return sportProfile == SportProfile.Cycling
                        ? BikePowerPriorities
                        : sportProfile == SportProfile.Running
                            ? RunPowerPriorities
                            : throw new ArgumentOutOfRangeException();

                case SydenorAttribute.Speed:
                    return sportProfile == SportProfile.Cycling
                        ? BikeSpeedPriorities
                        : sportProfile == SportProfile.Running
                            ? RunSpeedPriorities
                            : throw new ArgumentOutOfRangeException();

                case SydenorAttribute.Cadence:
                    return sportProfile == SportProfile.Cycling
                        ? BikeCadencePriorities
                        : sportProfile == SportProfile.Running
                            ? RunCadencePriorities
                            : throw new ArgumentOutOfRangeException();

                case SydenorAttribute.HeartRate:
                    return HeartRatePriorities;

                default:
                    return new Guid[] { };
            }
        }

        /// <summary>
        /// Returns the resolved list for a source type, which may come from config; an unmatched
        /// type yields a fresh empty array rather than an error.
        /// </summary>
        public static Guid[] GetPrioritiesForSourceType(DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                    return BikePowerPriorities;

                case DeviceSourceType.CyclingSpeedToPower:
                    return BikeSpeedPriorities;

                case DeviceSourceType.HeartRate:
                    return HeartRatePriorities;

                case DeviceSourceType.CyclingCadence:
                    return BikeCadencePriorities;

                case DeviceSourceType.CyclingControllable:
                    return BikeControllablePriorities;

                case DeviceSourceType.RunningPower:
                    return RunPowerPriorities;

                case DeviceSourceType.RunningSpeed:
                    return RunSpeedPriorities;

                case DeviceSourceType.RunningCadence:
                    return RunCadencePriorities;

                case DeviceSourceType.RunningControllable:
                    return RunControllablePriorities;
            }

            return new Guid[] { };
        }

        /// <summary>
        /// Returns the built-in list regardless of config. Unlike GetPrioritiesForSourceType, an
        /// unmatched type throws ArgumentOutOfRangeException.
        /// </summary>
        public static Guid[] GetDefaultPrioritiesForType(DeviceSourceType type)
        {
            switch (type)
            {
                case DeviceSourceType.CyclingPower:
                    return DefaultBikePowerPriorities;

                case DeviceSourceType.CyclingSpeedToPower:
                    return DefaultBikeSpeedPriorities;

                case DeviceSourceType.CyclingCadence:
                    return DefaultBikeCadencePriorities;

                case DeviceSourceType.CyclingControllable:
                    return DefaultBikeControllablePriorities;

                case DeviceSourceType.HeartRate:
                    return DefaultHeartRatePriorities;

                case DeviceSourceType.RunningPower:
                    return DefaultRunPowerPriorities;

                case DeviceSourceType.RunningSpeed:
                    return DefaultRunSpeedPriorities;

                case DeviceSourceType.RunningCadence:
                    return DefaultRunCadencePriorities;

                case DeviceSourceType.RunningControllable:
                    return DefaultRunControllablePriorities;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Logs only the lists whose config entry was non-empty, so default lists are never
        /// printed. Each GUID goes on its own line through ToLogString, under a heading with the
        /// list's name.
        /// </summary>
        private static void LogPriorities()
        {
            if (Debug)
            {
                // The same config check as in the static constructor decides whether this list
                // came from FromConfig and should be printed.
                if (!AppConfig.BleBikeControllablePriorities.IsNullOrEmpty())
                {
                    log.Debug(
                        $"BikeControllablePriorities:\n{string.Join("\n", BikeControllablePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleBikePowerPriorities.IsNullOrEmpty())
                {
                    log.Debug(
                        $"BikePowerPriorities:\n{string.Join("\n", BikePowerPriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleBikeCadencePriorities.IsNullOrEmpty())
                {
                    log.Debug(
                        $"BikeCadencePriorities:\n{string.Join("\n", BikeCadencePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleBikeSpeedPriorities.IsNullOrEmpty())
                {
                    log.Debug(
                        $"BikeSpeedPriorities:\n{string.Join("\n", BikeSpeedPriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleHeartRatePriorities.IsNullOrEmpty())
                {
                    log.Debug(
                        $"HeartRatePriorities:\n{string.Join("\n", HeartRatePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleRunControllablePriorities.IsNullOrEmpty())
                {
                    log.Debug(
                        $"RunControllablePriorities:\n{string.Join("\n", RunControllablePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleRunPowerPriorities.IsNullOrEmpty())
                {
                    log.Debug(
                        $"RunPowerPriorities:\n{string.Join("\n", RunPowerPriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleRunCadencePriorities.IsNullOrEmpty())
                {
                    log.Debug(
                        $"RunCadencePriorities:\n{string.Join("\n", RunCadencePriorities.Select(guid => guid.ToLogString()))}");
                }

                if (!AppConfig.BleRunSpeedPriorities.IsNullOrEmpty())
                {
                    log.Debug(
                        $"RunSpeedPriorities:\n{string.Join("\n", RunSpeedPriorities.Select(guid => guid.ToLogString()))}");
                }
            }
        }
    }
}
