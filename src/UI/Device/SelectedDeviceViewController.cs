/*
 * Drives one device panel mostly by polling in Update. Each frame it resolves the device to show:
 * a pending connection device if one is set, otherwise the device set manager's device for the
 * configured source type. It then refreshes name, status, signal, trainer and info fields, and
 * every half second up to four live values. Connection-status messages about the device's source
 * devices re-run the crank request and logging. The source type must be set before Start.
 */
#define NLOG_ALL

using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Extensions;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.UI.Device.TireSize;
using Sydenor.Utils;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Extensions;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class SelectedDeviceViewController : ViewController, IHandle<DeviceConnectionStatusChangedMessage>
    {
        public Action<BaseDevice> ShowCalibrationScreenAction { private get; set; }
        public Action<Action> ShowTrainerSelectionScreenAction { private get; set; }
        public Action<BaseDevice> ShowDebugScreenAction { private get; set; }
        public Action DeviceChangedAction { private get; set; }

        public event Action OnDisplayAllSensorsClick;

        private bool Debug => log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;

        private DeviceSetManager deviceSetManager;
        private SelectedDeviceViewBase view;
        /// <summary>
        /// Set once through SetSourceType before Start; it selects which device the manager
        /// supplies and which panel sections are shown.
        /// </summary>
        private DeviceSourceType type;
        private UnitSystem userUnitSystem;
        private DeviceInfoFormatter infoFormatter;
        private AbstractDevice device;
        /// <summary>
        /// When non-null, this device overrides the manager's device for this type, and
        /// InitDeviceIfChanged compares against it instead.
        /// </summary>
        private AbstractDevice pendingConnectionDevice;
        private TimeSpan updateValuesTimestamp;
        /// <summary>
        /// These hold the last trainer and tire size pushed to the view, so UpdateTrainer only
        /// calls SetTrainerData when one of them changes.
        /// </summary>
        private TrainerData classicTrainer;
        private TireSize.TireSize tireSize;

        protected override void Awake()
        {
            base.Awake();

            deviceSetManager = IoC.Get<DeviceSetManager>();
            userUnitSystem = IoC.Get<IUserManager>().GetUser().UnitSystem;
        }

        protected override void Start()
        {
            base.Start();

            view = GetComponent<SelectedDeviceViewBase>();
            view.SetSourceType(type);

            InitDeviceIfChanged();
        }

        protected void Update()
        {
            InitDeviceIfChanged();

            if (device == null)
            {
                view.ShowEmpty(true);
                return;
            }

            UpdateBaseDeviceCommonInfo(device);
            if (device is SpeedToPowerDevice speedToPowerDevice)
            {
                UpdateTrainer(speedToPowerDevice);
            }

            // Calibration is shown only for power or controllable sources while connected; crank
            // entry only for power sources whose device accepts SetCrankLength.
            view.ShowCalibration = (type == DeviceSourceType.CyclingPower || type == DeviceSourceType.CyclingControllable) && device.IsConnected;
            view.ShowCrank = type == DeviceSourceType.CyclingPower && device.IsConnected && device.SupportsCommands(CommandType.SetCrankLength);
            view.ShowDebugSupportsGearing = false;
            view.ShowDebugButton(ShowDebugButton(device));
            view.ShowEmpty(false);

            UpdateInfo();
            // Values refresh at most every 0.5 s, while name, status and info refresh every frame.
            if (Clock.SecondsSince(updateValuesTimestamp) > 0.5)
            {
                // In the LorvaVo build, a device that isn't itself a sample source falls back to
                // its first non-null source device; other builds show no values for such a device.
                var sampleSource = PeldaRia.BuildConfig.IsLorvavoApp
                    ? device as ISampleSource ?? device.SourceDevices.FirstOrDefault(baseDevice => baseDevice != null)
                    : device as ISampleSource;
                UpdateValues(sampleSource);
                updateValuesTimestamp = Clock.Now;
            }
        }

        public void SetPendingConnectionDevice(BaseDevice pendingDevice)
        {
            pendingConnectionDevice = pendingDevice;
        }

        public void Handle(DeviceConnectionStatusChangedMessage message)
        {
            // Reacts only when the changed device's address matches one of the current device's
            // source devices; a null message device is compared as a null address.
            if (device != null && device.SourceDevices.Any(baseDevice => baseDevice.Address == message.Device?.Address))
            {
                GetCrankLength();
                LogDevice();
            }
        }

        public void SetSourceType(DeviceSourceType value)
        {
            if (view != null)
            {
                throw new InvalidOperationException("DeviceSourceType must be set before view is initialized");
            }

            type = value;
        }

        private void InitDeviceIfChanged()
        {
            // With a pending device, reinitialise only when it differs from the current one;
            // without one, only when the manager's device for this type has changed. Both
            // comparisons are by reference.
            if (pendingConnectionDevice != null)
            {
                if (ReferenceEquals(pendingConnectionDevice, device))
                {
                    return;
                }
            }
            else if (ReferenceEquals(device, deviceSetManager.GetDevice(type)))
            {
                return;
            }

            device = pendingConnectionDevice ?? deviceSetManager.GetDevice(type);

            // If device is null, these calls throw; the empty catch swallows that, so
            // infoFormatter keeps its previous value and the method still goes on to raise
            // DeviceChangedAction.
            try
            {
                infoFormatter = new DeviceInfoFormatter(device.SourceDevices.FirstOrDefault());
                GetCrankLength();
                LogDevice();
            }
            catch
            {
            }

            if (device is ISampleSource sampleSource)
            {
                var supportedAttributes = sampleSource.SupportedAttributes.ToArray();
                // The view has only four value slots, so any extra attributes cannot all be shown;
                // the warning goes through log.Once keyed by the source device addresses.
                if (supportedAttributes.Length > 4)
                {
                    log.Once("More then 4 attributes for device", string.Join(", ", device.SourceDevices.Select(baseDevice => baseDevice.Address)))?.Warn($"More then 4 attributes for device {device} {type}: {string.Join(", ", supportedAttributes)}");
                }
            }

            DeviceChangedAction?.Invoke();
        }

        private void UpdateTrainer(SpeedToPowerDevice speedToPowerDevice)
        {
            // Refreshes only when the trainer ID, or the bike set's tire size name compared
            // case-insensitively, differs from what was last shown, so SetTrainerData is not
            // called every frame.
            if (classicTrainer?.TrainerId != speedToPowerDevice.ClassicTrainer.TrainerId
                || !String.Equals(tireSize?.Name, deviceSetManager.BikeDeviceSet?.TireSize?.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                classicTrainer = speedToPowerDevice.ClassicTrainer;
                tireSize = deviceSetManager.BikeDeviceSet?.TireSize;
                view.SetTrainerData(classicTrainer, tireSize);
            }
        }

        private void UpdateBaseDeviceCommonInfo(AbstractDevice baseDevice)
        {
            view.SetName(baseDevice.Name);
            view.SetConnectionStatus(baseDevice.ConnectionStatus);
            view.SetSignalStrength(baseDevice.SignalStrength);
        }

        private void UpdateInfo()
        {
            // Stays null until InitDeviceIfChanged builds it from the first source device; until
            // then the info fields are left untouched.
            if (infoFormatter != null)
            {
                view.SetBattery(infoFormatter.GetBatteryStatus());
                view.SetManufacturer(infoFormatter.GetManufacturer());
                view.SetFwRevision(infoFormatter.GetFwRevision());
                view.SetSwRevision(infoFormatter.GetSwRevision());
                view.SetHwRevision(infoFormatter.GetHwRevision());
                view.SetSerial(infoFormatter.GetSerial());
                view.SetModel(infoFormatter.GetModel());
                view.SetLocation(infoFormatter.GetLocation());
            }
        }

        private void UpdateValues(ISampleSource sampleSource)
        {
            if (sampleSource == null)
            {
                return;
            }

            // Attributes with no current sample or no UI mapping are dropped before the four slots
            // are filled.
            var attributes = FilterAndSortAttributes(sampleSource).Where(attribute => attribute.ToUiAttribute() != UiSydenorAttribute.None).ToArray();
            for (var i = 0; i < 4; i++)
            {
                // Past the end of the array, this yields the enum's default value; if no sample
                // comes back for it, SetValueUnits gets only the index.
                var attribute = attributes.ElementAtOrDefault(i);
                var sample = sampleSource.CurrentValue(attribute);
                if (sample == null)
                {
                    view.SetValueUnits(i);
                }
                else if (!sample.IsValid())
                {
                    // A sample that exists but isn't valid is shown as N/A together with the
                    // attribute's unit.
                    view.SetValueUnits(i, "N/A", attribute.ToUiAttribute().FormatAttributeUnit(userUnitSystem));
                }
                else
                {
                    view.SetValueUnits(i, attribute.ToUiAttribute().FormatAttributeParts(sample.Value, userUnitSystem));
                }
            }
        }

        private void LogDevice()
        {
            if (Debug)
            {
                var sampleSource = device as ISampleSource;
                log.Debug($"Device source type: {type} (supports show calibration: " +
                          $"{type == DeviceSourceType.CyclingPower || type == DeviceSourceType.CyclingControllable}, " +
                          $"connection status: {device?.ConnectionStatus}, " +
                          $"supported attributes: [{string.Join(", ", sampleSource?.SupportedAttributes ?? new List<SydenorAttribute>())}])"
                );
            }
        }

        /// <summary>
        /// Keeps only attributes that return a current sample and sorts them by Order(), except
        /// that this type's required attribute is forced to key 1; OrderBy is stable, so ties keep
        /// the source's order.
        /// </summary>
        private IEnumerable<SydenorAttribute> FilterAndSortAttributes(ISampleSource sampleSource)
        {
            // Do not include supportedAttributes that does not return a sample
            return sampleSource.SupportedAttributes
                .Where(attribute => sampleSource.CurrentValue(attribute) != null)
                .OrderBy(attribute => type.RequiredAttribute() == attribute ? 1 : attribute.Order());
        }

        private static bool ShowDebugButton(AbstractDevice absDevice)
        {
            // The property pattern also rejects null; only connected devices that can act as a
            // controllable cycling source qualify.
            if (absDevice is not { IsConnected: true } || !absDevice.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable))
            {
                return false;
            }

            // A resistance controller is unwrapped to the device it wraps, so the adapter checks
            // below, each gated by its own AppConfig debug flag, test the underlying device.
            absDevice = (AbstractDevice) ((absDevice as ResistanceController)?.Device ?? absDevice);

            var antDevice = absDevice is Backend.Device.Ant.AntDevice && AppConfig.DebugAntAdapter;
            var bleDevice = absDevice is Backend.Device.Ble.BleDevice && AppConfig.DebugBleAdapter;
            var techGym = absDevice is Backend.Device.LorvaVo.LorvaVoDevice && AppConfig.DebugTgAdapter;

            return antDevice || bleDevice || techGym;
        }

        public void DisplayAllSensors()
        {
            OnDisplayAllSensorsClick?.Invoke();
        }

        /// <summary>
        /// Clears this type's source in the manager, then releases removed devices; on the next
        /// Update, InitDeviceIfChanged picks up the manager's new device unless a pending one is
        /// set.
        /// </summary>
        public void RemoveDevice()
        {
            deviceSetManager.SetSource(type, null);
            deviceSetManager.ReleaseRemovedDevices();
        }

        public void SetCrankLength(string text)
        {
            if (!device.IsConnected || !device.SupportsCommands(CommandType.SetCrankLength))
            {
                return;
            }

            try
            {
                // The running indicator is turned off either by the response callback or right
                // away if SendCommand reports the command was not sent.
                view.SetSetCrankRunning(true);
                // double.Parse uses the current culture; text that doesn't parse lands in the
                // catch below and is logged.
                var crankLength = double.Parse(text);
                var sent = device.SendCommand(CommandFactory.SetCrankLength(crankLength, response =>
                {
                    {
                        view.SetSetCrankRunning(false);
                        if (!response.IsSuccess)
                        {
                            log.Warn("Set crank length failed");
                        }
                    }
                }));
                if (!sent)
                {
                    view.SetSetCrankRunning(false);
                    log.Warn("Sending crank length failed");
                }
            }
            catch (Exception e)
            {
                log.Warn(e, $"Unable to parse {text} to crank length");
            }
        }

        public void GetCrankLength()
        {
            // Only sets the view's request-running indicator, and only for a connected device
            // supporting RequestCrankLength; device must be non-null here.
            if (device.IsConnected && device.SupportsCommands(CommandType.RequestCrankLength))
            {
                view.SetRequestCrankRunning(true);
            }
        }

        public void NavigateToCalibrationScreen()
        {
            log.Warn($"Trying to navigate to calibration screen with {device} that does not support calibration");
        }

        public void NavigateToTrainerSelectionScreen()
        {
            // The callback handed to the selection screen re-initialises the trainer from the bike
            // device set, which lets UpdateTrainer see the new trainer ID on a later frame.
            ShowTrainerSelectionScreenAction?.Invoke(() =>
            {
                if (Debug)
                {
                    log.Debug("Trainer changed");
                }

                if (device is SpeedToPowerDevice speedToPowerDevice)
                {
                    speedToPowerDevice.InitTrainer(deviceSetManager.BikeDeviceSet?.ClassicTrainer);
                }
                else
                {
                    log.Warn("Trying to update trainer to no SpeedToPowerDevice");
                }
            });
        }

        public void NavigateToDebugScreen()
        {
            // Unwraps a resistance controller the same way ShowDebugButton does, then requires the
            // device info to list the controllable cycling source type before invoking
            // ShowDebugScreenAction.
            var baseDevice = (device as ResistanceController)?.Device ?? device as BaseDevice;
            if (baseDevice != null
                && baseDevice.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable))
            {
                ShowDebugScreenAction?.Invoke(baseDevice);
            }
            else
            {
                log.Warn($"Trying to navigate to debug screen with {device} that does not support resistance control");
            }
        }
    }
}
