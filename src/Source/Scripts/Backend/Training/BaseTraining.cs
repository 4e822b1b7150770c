/*
 * Runs one training session through the states Prepared, Running, Paused and Finished. Each
 * transition keeps the TrainingTimer, the DeviceSetManager and the main rider in step, and
 * StateChanged is raised only on a real change. Update is meant to run each frame: it advances the
 * riders, lets the subclass set resistance and backs up the activity once enough training time has
 * passed. Saves are chained through activitySavingTask so that each one waits for the one before
 * it. Finish saves once more and starts an import, and ActivityImportRefreshedMessage results
 * matched by local id then store the returned activity id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using AiUnity.Common.Log;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Subclasses must implement UpdateResistance and must set MainRider before Finish, Lap, Update
    /// while in progress, or CreateActivity is called, because these use it without a null check.
    /// </summary>
    public abstract class BaseTraining : IHandle<ActivityImportRefreshedMessage>
    {
        #region Variables

        protected const int MainRiderId = 1;
        protected const double MinSetResistanceInterval = 1;

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised directly even when nobody
        /// has subscribed.
        /// </summary>
        public event Action<BaseTraining> StateChanged = delegate { };
        public event Action<Riders.IRider> RiderAdded = delegate { };
        public event Action<int> RiderRemoved = delegate { };

        /// <summary>
        /// The backup check uses whole seconds and a strict comparison: with the last backup at 0,
        /// a backup fires once (int)Time reaches 31, and the next one at 62.
        /// </summary>
        public const int ActivityBackupInterval = 30;    // backup period in sec
        public const int ActivityMinDuration = 30;       // minimal duration (sec)

        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly SportProfile sport;
        private readonly IEventAggregator messenger;
        protected readonly DeviceSetManager DeviceSetManager;
        private readonly IActivityManager activityManager;

        /// <summary>
        /// Starts as an already-completed task, so the first SaveActivity await returns at once;
        /// afterwards it holds the most recent save.
        /// </summary>
        private Task activitySavingTask = Task.CompletedTask;
        private int lastActivityBackupTime = 0;
        /// <summary>
        /// Filled from activity.LocalId after each save and compared with incoming import messages;
        /// set back to 0 once an import succeeds.
        /// </summary>
        private int activityLocalId; // used while activity is not reposted
        /// <summary>
        /// Stays 0 until a successful import message supplies ActivityId; Finish also resets it to
        /// 0 before starting a new import.
        /// </summary>
        private int activityId;
        private TrainingState state;
        /// <summary>
        /// Snapshot taken in Finish so that TotalTime stops changing once the training is finished.
        /// </summary>
        private double totalTime;
        /// <summary>
        /// AddRider keeps this list free of duplicates; GenerateRiderId picks new ids with it in
        /// view.
        /// </summary>
        private List<int> allRidersIds = new List<int>();

        #endregion

        #region Constructors
        protected BaseTraining(SportProfile sport)
        {
            this.sport = sport;

            // All three services come from the IoC container, so they must be registered before
            // any training is built.
            messenger = IoC.Get<IEventAggregator>();
            DeviceSetManager = IoC.Get<DeviceSetManager>();
            activityManager = IoC.Get<IActivityManager>();

            // Handle is therefore invoked on the UI thread; the matching Unsubscribe is in the
            // finalizer.
            messenger.SubscribeBeginOnUIThread(this);

            Pauses = new List<Pause>();
            Timer = new Timer.TrainingTimer();
            // Assigned through the property setter; no outside handler can be attached yet, so
            // StateChanged reaches only the empty delegate.
            State = TrainingState.Prepared;
        }
        #endregion

        #region Destructor

        /// Destructor
        ~BaseTraining()
        {
           messenger.Unsubscribe(this);
        }


        #endregion

        #region Properties

        public SportProfile Sport => sport;

        /// <summary>
        /// State of simulation, read-only
        /// </summary>
        public TrainingState State 
        { 
            get
            {
                return state;
            }
            private set
            {
                // Assigning the current state again does nothing, so handlers see each change only
                // once.
                if (value != state)
                {
                    state = value;
                    StateChanged(this);
                }
            }
        }

        public DateTime StartTimeUtc { get; protected set; }

        public Timer.TrainingTimer Timer { get; private set; }

        /// <summary>
        /// Time since start of training
        /// </summary>
        public double Time => Timer.Time;

        /// <summary>
        /// Time since start of training, totalTime for finished training
        /// </summary>
       public double TotalTime
        {
            get
            {
                // Resume measures pause length from Timer.TotalTime, so that value keeps growing
                // while paused; because Finish leaves the timer paused, a finished training reads
                // the frozen snapshot instead.
                if (!IsFinished)
                {
                    return Timer.TotalTime;
                }
                return totalTime;
            }
        }

        /// <summary>
        /// Indicates whether simulation is in state <see cref="CycloDsp::STP_PREPARED"/>, so we can call <see cref="Start"/> method to start the simulation.
        /// </summary>
        public bool IsPrepared => State == TrainingState.Prepared;

        /// <summary>
        /// Indicates whether simulation is in state <see cref="CycloDsp::STP_RUNNING"/>, so we can call <see cref="Pause"/> method.
        /// </summary>
        public bool IsRunning => State == TrainingState.Running;

        /// <summary>
        /// Indicates whether simulation is in state <see cref="CycloDsp::STP_PAUSED"/>, so we can call <see cref="Resume"/> method.
        /// </summary>
        public bool IsPaused => State == TrainingState.Paused;

        /// <summary>
        /// Indicates whether simulation is in state <see cref="CycloDsp::STP_FINISHED"/>.
        /// </summary>
        public bool IsFinished => State == TrainingState.Finished;

        /// <summary>
        /// Gates UpdateRiders, so riders are not advanced while the training is prepared or
        /// finished.
        /// </summary>
        public bool InProgress => IsRunning || IsPaused;

        public Riders.RealRider MainRider { get; protected set; }

        public IReadOnlyList<int> AllRidersIds => allRidersIds;

        public List<Pause> Pauses { get; private set; }

        public ActivityImportData ActivityImport { get; private set; }

        #endregion

        #region Methods

        protected virtual void AddRider(Riders.IRider rider)
        {
            // A rider whose id is already known is ignored and RiderAdded is not raised again.
            if (allRidersIds.Contains(rider.Id))
            {
                return;
            }

            allRidersIds.Add(rider.Id);

            RiderAdded(rider);
        }

        public void RemoveRider(int riderId)
        {
            // List.Remove returns false for an unknown id, so RiderRemoved fires only for riders
            // that were actually present.
            if (allRidersIds.Remove(riderId))
            {
                RiderRemoved(riderId);
            }
        }

        /// <summary>
        /// Starts simulation, checks first if simulation is in state <see cref="CycloDsp::STP_PREPARED"/>. Start in different states is not possible.
        /// </summary>
        public virtual bool Start()
        {
            // Start works only from Prepared, so a finished training cannot be started again.
            if (IsPrepared == false) return false;

            StartTimeUtc = DateTime.UtcNow;
            Timer.Start();
            // State changes before the device set starts, so StateChanged handlers already see
            // Running when the devices begin training.
            State = TrainingState.Running;

            DeviceSetManager.StartTraining();
            return true;
        }

        /// <summary>
        /// Pauses simulation, checks first if simulation is in state <see cref="CycloDsp::STP_RUNNING"/>. Pause in different states is not possible.
        /// </summary>
        public bool Pause()
        {
            if (IsRunning == false) return false;
          
            Timer.Pause();
            State = TrainingState.Paused;
            DeviceSetManager.PauseTraining();

            return true;
        }

        /// <summary>
        /// Resumes simulation, checks first if simulation is in state <see cref="CycloDsp::STP_PAUSED"/>. Resume in different states is not possible.
        /// </summary>
        public bool Resume()
        {
            if (IsPaused == false) return false;

            // The pause length is the timer's TotalTime minus the value captured at pause:
            // captured 130 and now 190 gives a 60-second pause starting at LastPauseTime.
            var pauseTime = Timer.LastPauseTime;
            var pauseDuration = Timer.TotalTime - Timer.LastPauseTotalTime;
            var pause = new Pause(pauseTime, pauseDuration);
            // A pause is recorded only here on Resume, so a pause still open when Finish is called
            // is not added to Pauses.
            Pauses.Add(pause);
            
            Timer.Resume();
            State = TrainingState.Running;
            DeviceSetManager.ResumeTraining();

            return true;
        }

        /// <summary>
        /// Finishes simulation
        /// </summary>
        public bool Finish()
        {
            // Finish is allowed from Running or Paused, but not from Prepared or Finished.
            if (IsRunning == false
                && IsPaused == false) return false;

            // Taken before Timer.Pause so the finished total includes everything up to this
            // moment.
            totalTime = Timer.TotalTime;
            
            Timer.Pause();

            State = TrainingState.Finished;
            MainRider.Finish(Time);
            DeviceSetManager.StopTraining();

            // Short sessions are not saved: a Time of 29.9 skips the final save and import, while
            // 30 or more saves and starts the import.
            if (Time >= ActivityMinDuration)
            {
                // The save runs without being awaited, so Finish returns true before saving and
                // importing are done.
                _ = SaveActivity(true);
            }
            return true;
        }

        /// <summary>
        /// Ends current lap and starts new lap
        /// </summary>
        public virtual Lap Lap()
        {
            return MainRider.Lap(Time);
        }

        /// <summary>
        /// Performs simulation of actual training, should be called once per animation frame.
        /// </summary>
        public virtual void Update()
        {
            // Riders are updated before resistance and backup, so a backup taken in this frame
            // already contains this frame's rider data.
            UpdateRiders();
            UpdateResistance();

            BackupActivityIfNeeded();
        }

        protected abstract void UpdateResistance();

        protected virtual void UpdateRiders()
        {
            if (InProgress == false) return;
            MainRider.Update(Time);
        }

        protected void BackupActivityIfNeeded()
        {
            // Casting Time to int truncates it, so the comparison moves in whole seconds.
            if (lastActivityBackupTime < (int)Time - ActivityBackupInterval)
            {
                _ = SaveActivity();
                // Updated as soon as the save is started, not when it ends, so the next backup is
                // timed from this frame even if the save is still running or later fails.
                lastActivityBackupTime = (int)Time;
            }
        }

        public virtual ActivityData CreateActivity()
        {
            // In non-debug builds, a ride that used simulators produces no activity, and
            // SaveActivity then skips saving.
            if (PeldaRia.BuildConfig.IsDebug == false && MainRider.UsedSimulators)
            {
                return null;
            }

            // LocalId and Id come from earlier saves and imports, so the first snapshot carries 0
            // for both.
            var activity = new ActivityData
            {
                LocalId = activityLocalId,
                Id = activityId,
                UserId = MainRider.UserId,
                ActivityType = ActivityType.Normal,
                StartTimeUtc = StartTimeUtc,
                Distance = MainRider.Distance,
                TotalTime = TotalTime,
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

        private void SetSportIdToActivityData(ActivityData activity)
        {
            // Any sport other than Running is recorded as ergo cycling.
            switch (sport)
            {
                case SportProfile.Running: activity.SportId = ActivitySportId.ErgoRunning; break;
                default: activity.SportId = ActivitySportId.ErgoCycling; break;
            }
        }

        private void SetCurrentFormulaToActivityData(ActivityData activity)
        {
            // `is` binds tighter than `==`, so this is true unless the power source is a
            // SpeedToPowerDevice. It is also true when there is no bike device set, because null
            // never matches the type test.
            activity.CurrentFormula = DeviceSetManager.BikeDeviceSet?.PowerSource is SpeedToPowerDevice == false;
        }

        private void SetTimeSeriesToActivityData(ActivityData activity)
        {
            activity.Timeseries = new Dictionary<SydenorAttribute, List<double>>();

            var valueBuffers = MainRider.SamplesBuffers;

            foreach (var item in valueBuffers)
            {
                // ToList copies each sample buffer, so samples added later do not change an
                // activity that has already been built.
                var list = item.Value.Samples.ToList();
                activity.Timeseries.Add(item.Key, list);

            }
        }

        private void SetStatisticsToActivityData(ActivityData activity)
        {
            // The bike device set is checked first; the run device set is used only when no bike
            // set is present.
            if (DeviceSetManager.BikeDeviceSet is BikeDeviceSet bikeDeviceSet)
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
            else if (DeviceSetManager.RunDeviceSet is RunDeviceSet runDeviceSet)
            {
                activity.Statistic = new ActivityStatisticData
                {
                    IsAR = true,
                    SpeedSource = SourceDevices2StringArray(runDeviceSet.SpeedSource),
                    HeartRateSource = SourceDevices2StringArray(runDeviceSet.HeartRateSource),
                    CadenceSource = SourceDevices2StringArray(runDeviceSet.CadenceSource),
                    Sensors = new List<ActivityStatisticSensorData>()
                };
            }

            foreach (var device in DeviceSetManager.DeviceSet.SourceDevices)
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
                    Attributes = device.SupportedAttributes.Select(x => (int)x).ToArray()
                });
            }
        }

        private static string[] SourceDevices2StringArray(ISourceDevice source)
        {
            // A missing source gives null rather than an empty array.
            if (source == null) return null;
            return source.SourceDevices.Select(x => x.Address).ToArray();
        }

        private void SetPausesToActivityData(ActivityData activity)
        {
            activity.Pauses = new List<ActivityPauseData>();

            foreach (var pause in Pauses)
            {
                var pauseData = new ActivityPauseData(pause.StartTime, pause.Duration);
                activity.Pauses.Add(pauseData);
            }
        }

        private void SetLapsToActivityData(ActivityData activity)
        {
            activity.Laps = new List<ActivityLapData>();

            foreach (var lap in MainRider.Laps)
            {
                var lapData = new ActivityLapData(lap.Name, lap.StartTime, lap.EndTime, lap.StartDistance, lap.EndDistance);
                activity.Laps.Add(lapData);
            }
        }

        private void SetDeviceNameToActivityData(ActivityData activity)
        {
            // The device name is chosen in this order: the resistance controller's device, then
            // the first power source device, then the first run speed source device. If none is
            // present, a warning is logged and DeviceName is left unset.
            if (DeviceSetManager.BikeDeviceSet?.ResistanceController != null)
            {
                activity.DeviceName = DeviceSetManager.BikeDeviceSet.ResistanceController.Device.Name;
            }
            else if (DeviceSetManager.BikeDeviceSet?.PowerSource != null)
            {
                activity.DeviceName = DeviceSetManager.BikeDeviceSet.PowerSource.SourceDevices.First().Name;
            }
            else if (DeviceSetManager.RunDeviceSet?.SpeedSource != null)
            {
                activity.DeviceName = DeviceSetManager.RunDeviceSet.SpeedSource.SourceDevices.First().Name;
            }
            else
            {
                log.Warn("No device to set activity device name from");
            }
        }

        protected int GenerateRiderId()
        {
            return IdGenerator.GenerateId(allRidersIds, MainRiderId);
        }

        /// <summary>
        /// Waits for the previous save, builds a fresh activity snapshot and saves it on a worker
        /// thread. When startImport is true, it also waits for that save and then hands the
        /// activity to the import.
        /// </summary>
        private async Task SaveActivity(bool startImport = false)
        {
            try
            {
                // Waiting here keeps saves in order. A failure of the previous save is only
                // logged, so later saves still run.
                await activitySavingTask;
            }
            catch (Exception e)
            {
                log.Warn("Previous activity save failed: " + e);
            }

            // Built on the calling thread before Task.Run, so the worker saves a snapshot rather
            // than reading training state while it changes.
            var activity = CreateActivity();
            if (activity == null) return;

            activitySavingTask = Task.Run(() =>
            {
                activityManager.Save(activity);
                // Reads LocalId back from the saved object, so later snapshots and import message
                // matching use the id left there by Save.
                activityLocalId = activity.LocalId;
            });

            if (startImport)
            {
                await activitySavingTask;

                // Clears the results of any earlier import before starting a new one, so stale ids
                // and status are not shown during it.
                activityId = 0;
                ActivityImport = null;
                activityManager.StartImport(activity);
            }
        }

        void IHandle<ActivityImportRefreshedMessage>.Handle(ActivityImportRefreshedMessage message)
        {
            // Messages about other activities are ignored by comparing local ids.
            if (activityLocalId != message.LocalId) return;

            // The import status is stored whatever its state. Only on Success is the activity id
            // taken and the local id cleared, after which further messages for the old local id no
            // longer match.
            ActivityImport = message.Import;

            if (message.Import.State == ActivityImportState.Success)
            {
                activityId = message.ActivityId;
                activityLocalId = 0;
            }
        }
        #endregion
    }
}
