using System;
using System.Collections.Generic;
using DateTime = System.DateTime;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Activity {
    /// <summary>
    /// Stored as JSON under the user's activities path by ActivityDao.
    /// </summary>
    [Serializable]
    public class ActivityData : BaseData {
        // Local Id
        public int LocalId;
        
        // Import activity record
        public ActivityImportData Import;
        /// <summary>
        /// Optional sub-records; either may be null when the activity did not come from that
        /// source.
        /// </summary>
        public ActivityFtpTestResult FtpTestResult;
        
        // ID of the user, that this activity belongs to
        public int UserId;

        // Activity Info
        public string Name;
        public ActivityType ActivityType;
        /// <summary>
        /// Defaults to ErgoCycling when not set by the creator or the stored JSON.
        /// </summary>
        public ActivitySportId SportId = ActivitySportId.ErgoCycling;
        public ActivityTrainingType TrainingType;
        
        public string DeviceName;
        
        // Was the user using current Formula for performace calculations
        public bool CurrentFormula;
        
        // Route Id, maybe not necessary to refer to route when stored for a long time
        public int RouteId;
        public int EventId;
        public bool Race;

        // Activity Summary
        public DateTime StartTimeUtc;
        /// <summary>
        /// TotalTime, Distance and Climb are summary totals; units are set by the code that fills
        /// them.
        /// </summary>
        public double TotalTime;
        public double Distance;
        public double Climb;
        public List<ActivityLapData> Laps;
        public List<ActivitySplitData> Splits;
        /// <summary>
        /// Lists may be null on records that never recorded laps, splits or pauses.
        /// </summary>
        public List<ActivityPauseData> Pauses;

        // Timeseries of records in activity - each record has timestamps, so that the time lost due to pausing is captured
        public Dictionary<SydenorAttribute, List<double>> Timeseries;

        // Statistics
        public ActivityStatisticData Statistic;
    }
}
