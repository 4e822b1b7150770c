/*
 * Runs the lifecycle of a training session and turns its recorded data into saved activities.
 * Start, Pause, Resume and Finish move State through Prepared, Running, Paused and Finished; each
 * is guarded by the current state and also notifies the device set manager. Update advances the
 * main rider, pushes trainer resistance through the subclass's UpdateResistanceCycling at a
 * throttled rate, and backs the activity up periodically. CreateActivity takes a snapshot of
 * rider, timer and device data. SaveActivity writes that snapshot on a background task, one save
 * at a time, and the import message handler later records the server id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Timer;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training
{
    public abstract class BaseTraining<TMainRider, TRider> : EventAggregatorSubscriber, ITraining, IHandle<ActivityImportRefreshedMessage>
        where TMainRider : TRider, IRealRider where TRider : IRider
    {
        /// <summary>
        /// Minimum TotalTime between resistance updates that reported success.
        /// </summary>
        private const double MinSetResistanceSetInterval = 1;
        /// <summary>
        /// Finish skips its final save and import when Time is below this.
        /// </summary>
        public const int DefaultActivityMinDuration = 30;
        private const int ActivityBackupInterval = 30;
        /// <summary>
        /// Each event starts with an empty handler, so Invoke never meets a null delegate.
        /// </summary>
        public event Action<ITraining> StateChanged = a => { };
        public event Action<TRider> RiderAdded = a => { };
        public event Action<int> RiderRemoved = a => { };
        public bool AllowActivityImport { get; set; } = true;

        /// <summary>
        /// Starts at double.MinValue so the first throttle check passes whatever TotalTime is.
        /// </summary>
        private double LastResistanceSetTimeStamp { get; set; } = double.MinValue;

        protected readonly Backend.DeviceSet.DeviceSetManager deviceSetManager;
        private readonly Backend.Activity.IActivityManager activityManager;
        /// <summary>
        /// Every rider keyed by Id, including the main rider from construction on; it is used for
        /// duplicate checks and id generation.
        /// </summary>
        private readonly Dictionary<int, TRider> allRiders = new Dictionary<int, TRider>();

        /// <summary>
        /// activityLocalId comes from the last successful save and activityId from a successful
        /// import. CreateActivity stamps both onto each new snapshot.
        /// </summary>
        private int activityId, activityLocalId;
        private ActivityData savedActivity;
        /// <summary>
        /// TotalTime captured at Finish.
        /// </summary>
        private double totalTime;

        /// <summary>
        /// The most recent background save, which the next save waits for. It starts completed so
        /// the first save doesn't block.
        /// </summary>
        private Task activitySavingTask = Task.CompletedTask;
        private int lastActivityBackupTime;
        protected BaseTraining(TMainRider rider) : base(null, true)
        {
            Pauses = new List<Pause>();
            Timer = new TrainingTimer();

            State = TrainingState.Prepared;

            MainRider = rider;
            // Registering the main rider here makes AddRider reject any other rider with the same
            // Id.
            allRiders.Add(MainRider.Id, MainRider);

            deviceSetManager = IoC.Get<Backend.DeviceSet.DeviceSetManager>();
            activityManager = IoC.Get<Backend.Activity.IActivityManager>();
        }

        public ActivityImportData ActivityImport { get; private set; }
        public TMainRider MainRider { get; }
        public IEnumerable<TRider> AllRiders => allRiders.Values;
        /// <summary>
        /// Reads the live timer until Finished, then returns the value captured in Finish.
        /// </summary>
        public double TotalTime => IsFinished ? totalTime : Timer.TotalTime;

        private List<Pause> Pauses { get;  }

        public SportProfile Sport => MainRider.Sport;

        private TrainingState state;
        public TrainingState State
        {
            get => state;
            private set
            {
                // StateChanged fires only on a real change, so setting the same state twice raises
                // it once.
                if (value == state)
                    return;
                state = value;
                StateChanged.Invoke(this);
            }
        }

        public DateTime StartTimeUtc { get; protected set; }

         public TrainingTimer Timer { get; }
         public double Time => Timer.Time;

        public bool IsPrepared => State == TrainingState.Prepared;
        public bool IsRunning => State == TrainingState.Running;
        public bool IsPaused => State == TrainingState.Paused;
        public bool IsFinished => State == TrainingState.Finished;
        public bool InProgress => IsRunning || IsPaused;

        public int MinActivityDuration => DefaultActivityMinDuration;

        void IHandle<ActivityImportRefreshedMessage>.Handle(ActivityImportRefreshedMessage message)
        {
            // Only messages for this training's current local save id are taken.
            if (activityLocalId != message.LocalId)
                return;

            ActivityImport = message.Import;
            // A failed or pending import keeps the local id, so later messages for the same save
            // are still matched.
            if (message.Import.State != ActivityImportState.Success)
                return;

            activityId = message.ActivityId;
            // After a successful import the server id is kept and the local id is cleared for
            // later snapshots.
            activityLocalId = 0;
        }

        public virtual bool Start()
        {
            // Allowed only once, from Prepared; a finished training can't be restarted.
            if (!IsPrepared)
                return false;
            StartTimeUtc = DateTime.UtcNow;
            Timer.Start();
            State = TrainingState.Running;

            deviceSetManager.StartTraining();
            return true;
        }

        public bool Pause()
        {
            if (!IsRunning)
                return false;

            Timer.Pause();
            State = TrainingState.Paused;
            deviceSetManager.PauseTraining();
            return true;
        }

        public bool Resume()
        {
            if (!IsPaused)
                return false;

            // Read before Timer.Resume. The pause starts at LastPauseTime and lasts as long as
            // TotalTime has grown since LastPauseTotalTime.
            var pauseStartTime = Timer.LastPauseTime;
            var pauseDuration = Timer.TotalTime - Timer.LastPauseTotalTime;
            var pause = new Pause(pauseStartTime, pauseDuration);
            Pauses.Add(pause);
            Timer.Resume();
            State = TrainingState.Running;

            deviceSetManager.ResumeTraining();
            return true;
        }

        public bool Finish()
        {
            if (!IsRunning && !IsPaused)
                return false;
            // Captured before Timer.Pause and before State becomes Finished, the state that
            // switches TotalTime over to this field.
            totalTime = Timer.TotalTime;
            Timer.Pause();
            State = TrainingState.Finished;
            
            deviceSetManager.StopTraining();

            MainRider.Finish(Time);

            // Runs asynchronously with the import flag, and Finish returns without waiting for the
            // save.
            if (Time >= MinActivityDuration)
                SaveActivity(AllowActivityImport);

            return true;
        }

        private bool ShouldUpdateResistance()
        {
            if (!InProgress)
                return false;
            // For example, with the last successful set at TotalTime 41.2, the check fails at 41.9
            // and passes at 42.2.
            var timePassedFromLastChange = TotalTime - LastResistanceSetTimeStamp;
            return timePassedFromLastChange >= MinSetResistanceSetInterval;
        }

        public Lap Lap()
        {
            return MainRider.Lap(Time);
        }
        public virtual void Update()
        {
            UpdateRiders();
            // The timestamp moves only when UpdateResistanceCycling returns true, so a refused
            // update is tried again on the next call.
            if (ShouldUpdateResistance() && UpdateResistance())
                LastResistanceSetTimeStamp = TotalTime;
            // Runs in every state, not only while in progress.
            BackupActivityIfNeeded();
        }

        protected virtual void UpdateRiders()
        {
            if (!InProgress)
                return;

            MainRider.Update(Time);
        }

        protected virtual void AddRider(TRider rider)
        {
            // Null riders and duplicate ids are ignored, and RiderAdded fires only for a real
            // addition.
            if (rider == null || allRiders.ContainsKey(rider.Id))
                return;
            allRiders.Add(rider.Id, rider);
            RiderAdded.Invoke(rider);
        }

        protected void RemoveRider(int riderId)
        {
            // RiderRemoved fires only when the id was present.
            if (allRiders.Remove(riderId))
                RiderRemoved.Invoke(riderId);
        }

        private bool UpdateResistance()
        {
            // Resistance is driven only for cycling with a resistance controller; running or a
            // missing controller reports no change.
            if (Sport == SportProfile.Cycling && deviceSetManager.BikeDeviceSet?.ResistanceController != null)
                return UpdateResistanceCycling(deviceSetManager.BikeDeviceSet.ResistanceController);
            return false;
        }
        protected abstract bool UpdateResistanceCycling([NotNull] ResistanceController controller);
        protected int GenerateRiderId()
        {
            // Derives a new id from the ids already in allRiders.
            return IdGenerator.GenerateId(allRiders.Keys);
        }

        private void BackupActivityIfNeeded()
        {
            // With lastActivityBackupTime at 0, nothing happens until (int)Time reaches 31. The
            // save at 31 records 31, so the next one comes at 62.
            if (lastActivityBackupTime >= (int) Time - ActivityBackupInterval)
                return;
            SaveActivity();
            lastActivityBackupTime = (int) Time;
        }

        public virtual ActivityData CreateActivity()
        {
            // Outside debug builds, a session whose main rider used simulators yields no activity.
            // SaveActivity and the overriding subclasses treat null as nothing to save.
            if (!BuildConfig.IsDebug && MainRider.UsedSimulators)
                return null;
            var activity = new ActivityData
            {
                LocalId = activityLocalId,
                Id = activityId,
                UserId = MainRider.UserId,
                ActivityType = ActivityType.Normal,
                StartTimeUtc = StartTimeUtc,
                Distance = MainRider.Distance,
                TotalTime = TotalTime
            };
            SetSportIdToActivityData(activity);
            SetDeviceNameToActivityData(activity);
            SetCurrentFormulaToActivityData(activity);
            SetLapsToActivityData(activity);
            SetPausesToActivityData(activity);
            SetStatisticsToActivityData(activity);
            SetTimeSeriesToActivityData(activity);
            return activity;
        }

        public virtual ActivityDataNew CreateActivityNew()
        {
            if (!BuildConfig.IsDebug && MainRider.UsedSimulators)
                return null;
            var user = IoC.Get<IUserManager>().GetUser();
            // Builds the activity through ActivityDataBuilder with the current user, without the
            // local and server ids used by CreateActivity.
            var builder = new ActivityDataBuilder(StartTimeUtc, user, TotalTime, MainRider.TrainingTime, MainRider.Distance);
            return builder.SetSport(Sport)
                          .SetTimeSeries(MainRider.SamplesBuffers)
                          .SetLaps(MainRider.Laps)
                          .SetSensors(deviceSetManager.DeviceSet)
                          .Build();
        }

        private void SetSportIdToActivityData(ActivityData activity)
        {
            // Running maps to ErgoRunning; every other sport maps to ErgoCycling.
            activity.SportId = Sport == SportProfile.Running ? ActivitySportId.ErgoRunning : ActivitySportId.ErgoCycling;
        }

        private void SetCurrentFormulaToActivityData(ActivityData activity)
        {
            // False only when the bike power source is a SpeedToPowerDevice. No bike set or no
            // power source gives true.
            activity.CurrentFormula = !(deviceSetManager.BikeDeviceSet?.PowerSource is SpeedToPowerDevice);
        }

        private void SetTimeSeriesToActivityData(ActivityData activity)
        {
            activity.Timeseries = new Dictionary<SydenorAttribute, List<double>>();

            foreach (var pair in MainRider.SamplesBuffers)
            {
                var samples = pair.Value.Samples.ToList();
                activity.Timeseries.Add(pair.Key, samples);
            }
        }

        private void SetStatisticsToActivityData(ActivityData activity)
        {
            // A bike device set takes precedence; the run device set is used only when no bike set
            // exists.
            var bikeDeviceSet = deviceSetManager.BikeDeviceSet;

            if (bikeDeviceSet != null)
            {
                activity.Statistic = new ActivityStatisticData
                {
                    IsAR = true,
                    PowerSource = SourceDevices2StringArray(bikeDeviceSet.PowerSource),
                    ResistanceSource = bikeDeviceSet.ResistanceController?.Device.Address,
                    HeartRateSource = SourceDevices2StringArray(bikeDeviceSet.HeartRateSource),
                    CadenceSource = SourceDevices2StringArray(bikeDeviceSet.CadenceSource),
                    IsSpeedToPower = bikeDeviceSet.IsPowerFromSpeed,
                    Sensors = new List<ActivityStatisticSensorData>()
                };
            }
            else
            {
                var runDeviceSet = deviceSetManager.RunDeviceSet;
                if (runDeviceSet != null)
                    activity.Statistic = new ActivityStatisticData
                    {
                        IsAR = true,
                        SpeedSource = SourceDevices2StringArray(runDeviceSet.SpeedSource),
                        HeartRateSource = SourceDevices2StringArray(runDeviceSet.HeartRateSource),
                        CadenceSource = SourceDevices2StringArray(runDeviceSet.CadenceSource),
                        Sensors = new List<ActivityStatisticSensorData>()
                    };
            }

            // Lists every source device of the current device set, whichever set supplied the
            // header above.
            foreach (var device in deviceSetManager.DeviceSet.SourceDevices)
            {
                activity.Statistic.Sensors.Add(new ActivityStatisticSensorData
                {
                    DeviceName = device.Name,
                    IsTrainer = device.DeviceInfo.SupportedSourceTypes.HasFlag(DeviceSourceType.CyclingControllable),
                    Protocol = device.DeviceInfo.Interface.ToString(),
                    Manufacturer = device.DeviceInfo.Manufacturer,
                    Battery = device.DeviceHwData.Battery ?? -1,
                    FwRevision = device.DeviceHwData.FwRevision,
                    HwRevision = device.DeviceHwData.HwRevision,
                    SwRevision = device.DeviceHwData.SwRevision,
                    Model = device.DeviceHwData.Model,
                    Serial = device.DeviceHwData.Serial,
                    Location = device.DeviceHwData.Location,
                    Id = device.DeviceInfo.Address,
                    Attributes = device.SupportedAttributes.Select(x => (int) x).ToArray()
                });
            }
        }

        private static string[] SourceDevices2StringArray(ISourceDevice source)
        {
            // A null source gives null instead of an empty array.
            return source?.SourceDevices.Select(x => x.Address).ToArray();
        }

        private void SetPausesToActivityData(ActivityData activity)
        {
            activity.Pauses = new List<ActivityPauseData>();
            foreach (var p in Pauses)
                activity.Pauses.Add(new ActivityPauseData(p.StartTime, p.Duration));
        }

        private void SetLapsToActivityData(ActivityData activity)
        {
            activity.Laps = new List<ActivityLapData>();
            foreach (var lap in MainRider.Laps)
                activity.Laps.Add(new ActivityLapData(lap.Name, lap.StartTime, lap.EndTime, lap.StartDistance,
                    lap.EndDistance));
        }

        private void SetDeviceNameToActivityData(ActivityData activity)
        {
            // The name comes from the resistance controller first, then the first power source
            // device, then the first run speed device. If none exists, only a warning is logged.
            if (deviceSetManager.BikeDeviceSet?.ResistanceController != null)
                activity.DeviceName = deviceSetManager.BikeDeviceSet.ResistanceController.Device.Name;
            else if (deviceSetManager.BikeDeviceSet?.PowerSource != null)
                activity.DeviceName = deviceSetManager.BikeDeviceSet.PowerSource.SourceDevices.First().Name;
            else if (deviceSetManager.RunDeviceSet?.SpeedSource != null)
                activity.DeviceName = deviceSetManager.RunDeviceSet.SpeedSource.SourceDevices.First().Name;
            else
                Log.Warn("No device to set activity device name from");
        }

        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private async Task SaveActivity(bool startImport = false)
        {
            // Waiting for the previous save keeps saves in order and one at a time.
            await activitySavingTask;
            // The snapshot is built on the calling thread; only the write runs on the background
            // task.
            var activity = CreateActivity();
            if (activity == null)
                return;
            activitySavingTask = Task.Run(() =>
            {
                try
                {
                    activityManager.Save(activity);
                }
                catch (Exception e)
                {
                    Log.Error("Activity save failed: " + e);
                    // On failure the local id and saved activity keep their earlier values.
                    return;
                }
                activityLocalId = activity.LocalId;
                savedActivity = activity;
            });

            if (!startImport)
                return;
            await activitySavingTask;
            // Reference check: the import starts only if this exact snapshot was saved, not a
            // failed one or a newer one.
            if (savedActivity != activity)
                return;
            // Clears the old server id and import state before starting a new import, so the
            // handler repopulates them.
            activityId = 0;
            ActivityImport = null;
            activityManager.StartImport(activity);
        }

        public async Task<ActivityData> GetSavedActivity()
        {
            // Waits for any pending save; the result is null until a save has succeeded.
            await activitySavingTask;
            return savedActivity;
        }
    }
}
