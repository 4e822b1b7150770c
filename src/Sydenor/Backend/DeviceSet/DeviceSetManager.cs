using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using fastJSON;
using JetBrains.Annotations;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Messages;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using Sydenor.UI.Device;
using Sydenor.UI.Device.TireSize;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// Manage source device and <see cref="BaseDeviceSet"/> creation. Hold reference to created device set.
    /// Reacts on <i>EventAggregator</i> event about new user data.
    /// </summary>
    public class DeviceSetManager : EventAggregatorSubscriber,
        IHandle<UserRefreshedMessage>,
        IHandle<UserDataChangedMessage>,
        IHandle<UserSettingsChangedMessage>,
        IHandle<DeviceInfoChangedMessage>
    {
        /// <summary>
        /// Create and resolve source devices and device sets.
        /// </summary>
        /// <param name="storage">Provides data about saved device sets</param>
        /// <param name="env">Device <see cref="DeviceEnvironment"/> that influences calculations mainly user and sport profile data.
        /// If <c>null</c>, instance provided by <see cref="DeviceEnvironment.GetInstance"/> is used.</param>
        /// <param name="deviceAdapter">Device adapter instance or <c>null</c> to use instance provided by <see cref="IoC"/></param>
        /// <param name="userManager">User manager instance or <c>null</c> to use instance provided by <see cref="IoC"/></param>
        /// <param name="setMultipleSource">Whether the <see cref="DeviceSetManager"/> should use multiple source for single <see cref="BaseDeviceSet"/></param>
        ///  <param name="defaultDeviceSetData">Default device sets data, or <c>null</c>,
        /// when <see cref="DeviceSetData.DefaultDeviceSetsData"/> should be used</param>
        public DeviceSetManager(IDeviceSetsDao storage, DeviceEnvironment env = null,
            MainDeviceAdapter deviceAdapter = null, IUserManager userManager = null, bool setMultipleSource = true,
            DeviceSetData defaultDeviceSetData = null)
            : base(null, true)
        {
            // The parameter is reused for the IoC fallback.
            userManager = userManager ?? IoC.Get<IUserManager>();

            //device & adapters
            settings = env ?? DeviceEnvironment.GetInstance();
            // Copied once. Later changes arrive through HandleUserDataChange.
            settings.UserWeight = userManager.GetUser().Weight;
            DeviceAdapter = deviceAdapter ?? IoC.Get<MainDeviceAdapter>();
            DefaultDeviceSetData = defaultDeviceSetData ?? DeviceSetData.DefaultDeviceSetsData;

            activeSportProfile = userManager.GetSettings().SelectedSportProfile;
            if (activeSportProfile != SportProfile.Unselected)
                triggerUnselectedSportProfileError = true;

            // SetStorage builds the first device set, so the adapter, default data and sport
            // profile must be assigned before it.
            SetStorage(storage);

            // Assigned after the set exists, so the setter pushes the value to it.
            SetMultipleSources = setMultipleSource;

            LoggingManager = IoC.Get<LoggingManager>();
        }

        private static readonly NLogger log = SydenorLogger.GetLogger();

        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugAnyDeviceAdapter;

        internal readonly LoggingManager LoggingManager;

        #region Dao

        private IDeviceSetsDao deviceSetsDao;

        /// <summary>
        /// Changes current <see cref="IDeviceSetsDao"/>
        /// </summary>
        /// <param name="storage"><see cref="IDeviceSetsDao"/></param>
        public void SetStorage(IDeviceSetsDao storage)
        {
            if (storage == null)
                throw new ArgumentNullException(nameof(storage), $"{nameof(IDeviceSetsDao)} storage instance can not be null!");

            if (storage.Equals(deviceSetsDao))
                return;

            deviceSetsDao = storage;

            // Every change of storage rebuilds the device set.
            ResetDeviceSet();
        }

        #endregion

        #region Settings

        #region ActiveSportProfile

        private SportProfile activeSportProfile;
        /// <summary>
        /// Set once a profile other than Unselected is chosen. Before that, the reset for
        /// Unselected logs no error.
        /// </summary>
        private bool triggerUnselectedSportProfileError;

        public SportProfile ActiveSportProfile
        {
            get => activeSportProfile;

            set
            {
                if (activeSportProfile == value)
                    return;

                activeSportProfile = value;
                if (activeSportProfile != SportProfile.Unselected)
                    triggerUnselectedSportProfileError = true;

                // Rebuilds the set: going from Cycling to Running replaces the BikeDeviceSet with
                // a RunDeviceSet.
                ResetDeviceSet();
            }
        }

        #endregion

        #region Simulator

        /// <summary>
        /// Enable or disable Simulator devices.
        /// Changes are stored in <see cref="DeviceSetsData"/> under <see cref="DeviceSetData.SimulatorAdapterOn"/> value.
        /// </summary>
        public bool UseSimulators
        {
            get
            {
                return useSimulator;
            }
            set
            {
                CheckDisposed();

                // Compared with the cached value, not with what storage holds.
                if (useSimulator == value)
                    return;

                // sync initial data and update storage
                ChangeDeviceSetsDataIf(data =>
                {
                    data.SimulatorAdapterOn = value;
                    return true;
                });

                UpdateSimulatorSettings(DeviceSetsData);
            }
        }

        /// <summary>
        /// Change Simulator power output. Result has no direct influence on <see cref="BaseDeviceSet"/>.
        /// However <see cref="ResistanceController"/> will have re-matched simulator power in the next run.
        /// Changes are stored in <see cref="DeviceSetsData"/> under <see cref="DeviceSetData.SimulatorPower"/> value.
        /// </summary>
        public int SimulatorPower
        {
            get
            {
                return simulatorPower;
            }
            set
            {
                CheckDisposed();

                if (simulatorPower == value)
                    return;

                // sync initial data and update storage
                ChangeDeviceSetsDataIf(data =>
                {
                    data.SimulatorPower = value;
                    return true;
                });

                UpdateSimulatorSettings(DeviceSetsData);
            }
        }
        private bool useSimulator;
        private int simulatorPower;

        /// <summary>
        /// Current instance of SimulatorDeviceAdapter. May be <c>null</c>.
        /// </summary>
        public SimulatorDeviceAdapter SimulatorDeviceAdapter => DeviceAdapter.GetAdapters(ConnectionInterface.Simulator).FirstOrDefault((adapter => adapter is SimulatorDeviceAdapter)) as SimulatorDeviceAdapter;
        #endregion

        private readonly DeviceEnvironment settings;

        #region Data

        public DeviceSetData DeviceSetsData
        {
            get
            {
                // Loaded from storage on every access. When nothing is stored, the
                // DefaultDeviceSetData instance itself is returned, not a copy.
                var data = deviceSetsDao.Load();
                if (data == null)
                {
                    if (Debug)
                        log.Debug("Using default bike");
                    data = DefaultDeviceSetData;
                }

                return data;
            }
        }

        public DeviceSetData DefaultDeviceSetData { get; set; }

        #endregion
        #endregion

        #region DeviceSet

        /// <summary>
        /// Reacts on <see cref="AdapterDeviceViewModel.AdapterConnectionStatus"/> changed to disable multiple sources for one device.
        /// Value is recursively propagated across all <see cref="BaseDeviceSet"/> and their <see cref="BaseDeviceSet.GetSources()"/>.
        /// By default, it is <c>true</c>.
        /// </summary>
        public bool SetMultipleSources
        {
            get { return setMultipleSources; }
            internal set
            {
                // Kept even without a set, and ResetDeviceSet applies it to each new set.
                setMultipleSources = value;

                if (DeviceSet != null)
                    DeviceSet.SetMultipleSources = setMultipleSources;
            }
        }
        private bool setMultipleSources;

        /// <summary>
        /// Current <see cref="BaseDeviceSet"/>. Changes after set change.
        /// </summary>
        public BaseDeviceSet DeviceSet { get; private set; }

        /// <inheritdoc cref="DeviceSet"/>
        public BikeDeviceSet BikeDeviceSet => DeviceSet as BikeDeviceSet;

        /// <inheritdoc cref="DeviceSet"/>
        public RunDeviceSet RunDeviceSet => DeviceSet as RunDeviceSet;

        #endregion

        public MainDeviceAdapter DeviceAdapter { get; }

        #region Training methods

        /// <summary>
        /// Start training loop with created device.
        /// </summary>
        public bool StartTraining()
        {
            // Only the Cycling profile with a resistance controller reaches the device. Otherwise
            // this returns false.
            return (ActiveSportProfile == SportProfile.Cycling && BikeDeviceSet?.ResistanceController?.StartTraining() == true);
        }

        /// <summary>
        /// Pause training device.
        /// </summary>
        public bool PauseTraining()
        {
            return (ActiveSportProfile == SportProfile.Cycling && BikeDeviceSet?.ResistanceController?.PauseTraining() == true);
        }

        /// <summary>
        /// Resume training on paused device.
        /// </summary>
        public bool ResumeTraining()
        {
            return (ActiveSportProfile == SportProfile.Cycling && BikeDeviceSet?.ResistanceController?.ResumeTraining() == true);
        }

        /// <summary>
        /// Stop training on device.
        /// </summary>
        public bool StopTraining()
        {
            return (ActiveSportProfile == SportProfile.Cycling && BikeDeviceSet?.ResistanceController?.StopTraining() == true);
        }

        #endregion

        #region Source creation

        /// <summary>
        /// Set manualy specific source for current <see cref="DeviceSet"/>.
        /// </summary>
        /// <param name="type"><see cref="DeviceSourceType"/>Source type is used to identify position in current device set.</param>
        /// <param name="device"><see cref="AbstractDevice"/> to be set.
        /// If <c>null</c>, current device is released and value in current set set to <c>null</c></param>
        public void SetSource(DeviceSourceType type, AbstractDevice device)
        {
            CheckDisposed();
            // DeviceSet is null until a profile other than Unselected has been selected.
            DeviceSet.SetSource(type, device);
        }

        /// <summary>
        /// Create current device set.
        /// </summary>
        private void ResetDeviceSet()
        {
            // The adapter is reset before the old set is released and the new one built.
            DeviceAdapter.Reset();

            //prepare
            var data = DeviceSetsData;

            //release old
            if (DeviceSet != null)
            {
                // Unsubscribed so changes of the old set are no longer saved.
                DeviceSet.DeviceSetChanged -= OnDeviceSetChanged;

                //disposed of the wrapper
                foreach (var wrapperDevice in DeviceSet.GetSources()
                                                    .OfType<WrapperDevice>())
                    wrapperDevice.Release();

            }

            //create new
            switch (ActiveSportProfile)
            {
                case SportProfile.Unselected:
                {
                    if (triggerUnselectedSportProfileError)
                        log.Error("Unable to create DeviceSetManager, no selected SportProfile");

                    // Returns early: DeviceSet keeps the previous instance, no longer subscribed,
                    // and neither devices nor settings are updated.
                    return;
                }
                case SportProfile.Cycling:
                    try
                    {
                        // A null result, when no set is stored, gives an empty set. A set of the
                        // wrong type throws and is caught below.
                        DeviceSet = (BikeDeviceSet)SampleSourceFactory.CreateSource(data.BikeDeviceSet, DeviceAdapter) ?? new BikeDeviceSet();
                    }
                    catch (CreateSourceException cre)
                    {
                        log.Warn(cre, $"Unable to create {nameof(BikeDeviceSet)} due to {nameof(CreateSourceException)}: {cre.Message}\n{JSON.ToJSON(data.BikeDeviceSet)}");
                        DeviceSet = new BikeDeviceSet();

                        // The empty set is saved at once and replaces the stored data that could
                        // not be built.
                        UpdateDeviceSet();
                    }
                    catch (Exception e)
                    {
                        log.Warn(e, $"Unable to create {nameof(BikeDeviceSet)} due to Exception: {e.Message}\n{JSON.ToJSON(data.BikeDeviceSet)}");
                        DeviceSet = new BikeDeviceSet();

                        UpdateDeviceSet();
                    }
                    break;

                case SportProfile.Running:
                    try
                    {
                        DeviceSet = (RunDeviceSet)SampleSourceFactory.CreateSource(data.RunDeviceSet, DeviceAdapter) ?? new RunDeviceSet();
                    }
                    catch (CreateSourceException cre)
                    {
                        log.Warn(cre, $"Unable to create {nameof(RunDeviceSet)} due to {nameof(CreateSourceException)}: {cre.Message}\n{JSON.ToJSON(data.RunDeviceSet)}");
                        DeviceSet = new RunDeviceSet();

                        UpdateDeviceSet();
                    }
                    catch (Exception e)
                    {
                        log.Warn(e, $"Unable to create {nameof(RunDeviceSet)} due to Exception: {e.Message}\n{JSON.ToJSON(data.RunDeviceSet)}");
                        DeviceSet = new RunDeviceSet();

                        UpdateDeviceSet();
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(ActiveSportProfile), $@"Unknown {nameof(ActiveSportProfile)} {nameof(SportProfile)} value: {ActiveSportProfile}");
            }

            // Must follow the assignment of DeviceSet: it keeps only the devices the new set uses.
            ReleaseRemovedDevices();

            // set new device set from data
            UpdateSetting(data);

            //register on change
            if (DeviceSet != null)
            {
                // Subscribed only after setup, so only later changes of the set call
                // OnDeviceSetChanged.
                DeviceSet.DeviceSetChanged += OnDeviceSetChanged;
                DeviceSet.SetMultipleSources = SetMultipleSources;
            }
        }

        /// <summary>
        /// Recreate current <see cref="DeviceSet"/> when the change occured.
        /// </summary>
        private void OnDeviceSetChanged(object sender, BaseDeviceSet e)
        {
            // Every change of the set is saved to storage.
            if (!IsDisposed)
                UpdateDeviceSet();
        }
        #endregion

        #region Event handlers

        public void Handle(UserRefreshedMessage message)
        {
            if (IsDisposed)
            {
                log.Warn($"{GetType().Name} disposed, but {nameof(IHandle)} got called");
                return;
            }

            HandleUserDataChange(message.User);
        }

        public void Handle(UserDataChangedMessage message)
        {
            if (IsDisposed)
            {
                log.Warn($"{GetType().Name} disposed, but {nameof(IHandle)} got called");
                return;
            }

            HandleUserDataChange(message.Data);
        }

        public void Handle(UserSettingsChangedMessage message)
        {
            if (IsDisposed)
            {
                log.Warn($"{GetType().Name} disposed, but {nameof(IHandle)} got called");
                return;
            }

            HandleUserSettingsDataChange(message.Data);
        }

        public void Handle(DeviceInfoChangedMessage message)
        {
            if (IsDisposed)
            {
                log.Warn($"{GetType().Name} disposed, but {nameof(IHandle)} got called");
                return;
            }

            try
            {
                // Only a device of the current set causes a save. Any failure, including a missing
                // set, is logged here.
                if (DeviceSet.SourceDevices.Any(d => d.Address.Equals(message.DeviceInfo.Address)))
                    UpdateDeviceSet();
            }
            catch (Exception e)
            {
                log.Error(e, $"Error during {nameof(UpdateDeviceSet)}: {e.Message}");
            }
        }
        #endregion

        protected override void DoDisposeManaged()
        {
            if (IsDisposed)
                return;

            var set = DeviceSet;
            if (set != null)
            {
                //disposed of the wrapper
                foreach (var wrapperDevice in set.GetSources().OfType<WrapperDevice>())
                    wrapperDevice.Release();
            }

            IsDisposed = true;
        }

        public bool IsDisposed { get; private set; }

        public void ReleaseRemovedDevices()
        {
            var connectedDevices = DeviceAdapter.GetDevices() as IEnumerable<BaseDevice>;
            var usedDevices = DeviceSet.SourceDevices;

            // Compared by address, not by instance. Each adapter device whose address the set does
            // not use is released.
            foreach (var device in connectedDevices.ExceptBy(usedDevices, device => device.Address))
            {
                DeviceAdapter.ReleaseDevice(device);
            }

            if (Debug)
                log.Debug($"Devices connected: {DeviceAdapter.GetDevices().Count()}");
        }

        #region helper

        /// <summary>
        /// Create a copy od current <see cref="DeviceSetData"/> and allow to change it using <paramref name="changeFunc"/> delegate.
        /// <para/>Same function as the deprecated <see cref="StorageManager"/> method with same name.
        /// </summary>
        /// <param name="changeFunc">
        /// Function that validates <see cref="DeviceSetData"/> and return true if it should be changed.
        /// </param>
        public void ChangeDeviceSetsDataIf([NotNull] Func<DeviceSetData, bool> changeFunc)
        {
            var data = DeviceSetsData;
            // changeFunc edits data in place. When it returns false, nothing is saved or applied.
            if (changeFunc(data))
            {
                if (Debug)
                    log.Debug("DeviceSetsData changed: " + JSON.ToJSON(data));
                // Saved before the settings are applied to the device set and simulator.
                deviceSetsDao.Save(data);
                UpdateSetting(data);
            }
        }

        private void UpdateSetting([NotNull] DeviceSetData data)
        {
            settings.SportProfile = ActiveSportProfile;

            UpdateBikeDeviceSetSettings(data);
            UpdateSimulatorSettings(data);
        }

        private void UpdateBikeDeviceSetSettings([NotNull] DeviceSetData data)
        {
            if (BikeDeviceSet == null)
                return;

            try
            {
                // TireSize.From may give null, which leaves the wheel circumference unchanged.
                BikeDeviceSet.TireSize = TireSize.From(data.BikeDeviceSet.TireSize);
                if (BikeDeviceSet.TireSize != null)
                    settings.WheelCircumference = BikeDeviceSet.TireSize.Circumference / 1000.0;
            }
            catch (Exception e)
            {
                // On failure the previous wheel circumference stays.
                log.Error(e, $"Unable to update {nameof(DeviceEnvironment)} with {$"{nameof(TireSize)} {data.BikeDeviceSet.TireSize}"}");
            }
        }

        private void UpdateSimulatorSettings([NotNull] DeviceSetData deviceSetsData)
        {
            useSimulator = deviceSetsData.SimulatorAdapterOn;
            simulatorPower = deviceSetsData.SimulatorPower;
            if (Debug)
                log.Debug("Turn simulator adapter " + (useSimulator ? "on" : "off"));

            if (useSimulator)
                SimulatorDeviceAdapter?.TurnOn();
            else
                SimulatorDeviceAdapter?.TurnOff();

            DeviceSet?.UpdateSimulatorSettings(deviceSetsData);
        }

        private void UpdateDeviceSet()
        {
            ChangeDeviceSetsDataIf(data =>
            {
                // Only the active set's data is replaced. The stored data of the other profile is
                // kept.
                if (BikeDeviceSet is BikeDeviceSet bikeDevice)
                    data.BikeDeviceSet = BikeDeviceSetData.From(bikeDevice);

                if (RunDeviceSet is RunDeviceSet runDevice)
                    data.RunDeviceSet = RunDeviceSetData.From(runDevice);

                return true;
            });
        }

        private void HandleUserDataChange([NotNull] UserData user)
        {
            // Weights closer than 0.00001 count as equal, and nothing is updated.
            if (Math.Abs(settings.UserWeight - user.Weight) < 0.00001)
            {
                if (Debug)
                    log.Debug("UserData changed, Weight value not changed.");
                return;
            }

            try
            {
                settings.UserWeight = user.Weight;

                if (Debug)
                    log.Debug($"UserData changed, updating {nameof(DeviceEnvironment)}: {$"{nameof(DeviceEnvironment.UserWeight)} = {settings.UserWeight}"}");
            }
            catch (Exception e)
            {
                log.Error(e, $"Unable to update {nameof(DeviceEnvironment)}");
            }
        }

        private void HandleUserSettingsDataChange(UserSettingsData userSettings)
        {
            if (ActiveSportProfile == userSettings.SelectedSportProfile)
                return;

            // The setter rebuilds the device set for the new profile.
            ActiveSportProfile = userSettings.SelectedSportProfile;

            if (Debug)
                log.Debug($"Selected {nameof(ActiveSportProfile)} changed, resetting {nameof(DeviceSetManager)} to {ActiveSportProfile}");
        }

        private void CheckDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        #endregion
    }
}
