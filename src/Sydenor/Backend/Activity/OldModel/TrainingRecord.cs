using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Sydenor.Backend.Activity;
using PeldaRia.Utils;

namespace Sydenor.Backend.Activity.OldModel
{
    /// <summary>
    /// Class TrainingRecord.
    /// </summary>
    public class TrainingRecord
    {
        private int nRecordID;
        private string start;
        private string userNick;
        private int trackID;
        private int workoutID;
        private bool trackRec;
        private int trackRate;
        private int energy;
        private int workKJ;
        private string deviceName;
        private double dist;
        private double ascent;
        private double descent;
        private string name;
        private bool passage;
        /// <summary>
        /// Taken once when the record is constructed, in whole hours: the double-to-int cast
        /// truncates toward zero, so an offset of +5:30 becomes 5 and -3:30 becomes -3.
        /// </summary>
        private int timeZone = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalHours;
        private int fitnessID;
        private TimeSpan raceTime = TimeSpan.Zero;
        private TimeSpan raceTimeUnOffical = TimeSpan.Zero;
        private int raceID = -1;
        /// <summary>
        /// -1 marks "never set"; the getter clamps it, so an unset version reads and serializes as
        /// 0.
        /// </summary>
        private int calculationVersion = -1;

        private TrainingRecordActivityType activityType;
        private TrainingRecordActivityBaseType activityBaseType;
        private TrainingFtpResult ftpresult = null;

        /// <summary>
        /// Excluded here because the same list is serialized through Samples; without XmlIgnore the
        /// samples would be written twice.
        /// </summary>
        [XmlIgnore]
        public List<TrainingRecordSample> manager = new List<TrainingRecordSample>();
        /// <summary>
        /// The collection fields must stay non-null. Their properties have no setter, so
        /// XmlSerializer fills the existing lists when reading.
        /// </summary>
        private List<TrackRecordSplit> splitTimes = new List<TrackRecordSplit>();
        private List<TrainingRecordSection> sections = new List<TrainingRecordSection>();
        private List<TrainingRecordPause> pauses = new List<TrainingRecordPause>();

        /// <summary>
        /// Gets or sets the FTP test result.
        /// </summary>
        /// <value>The FTP test result.</value>
        public TrainingFtpResult FTPTestResult
        {
            get
            {
                return this.ftpresult;
            }
            set
            {
                this.ftpresult = value;
            }
        }

        [XmlElement]
        public int RecordID
        {
            get { return this.nRecordID; }
            set { this.nRecordID = value; }
        }

        /// <summary>
        /// Gets or sets the base type of the activity.
        /// </summary>
        /// <value>The base type of the activity.</value>
        public TrainingRecordActivityBaseType ActivityBaseType
        {
            get { return this.activityBaseType; }
            set { this.activityBaseType = value; }
        }

        /// <summary>
        /// Gets or sets the type of the activity.
        /// </summary>
        /// <value>The type of the activity.</value>
        public TrainingRecordActivityType ActivityType
        {
            get { return this.activityType; }
            set { this.activityType = value; }
        }

        [XmlElement]
        public int FitnessID
        {
            get { return this.fitnessID; }
            set { this.fitnessID = value; }
        }

        [XmlElement("trainingName")]
        public string TrainingName
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [XmlElement("CalcVersion")]
        public int CalculationVersion
        {
            get { return Math.Max(this.calculationVersion, 0); }
            set { this.calculationVersion = value; }
        }

        [XmlElement]
        public int WorkKJ
        {
            get { return this.workKJ; }
            set { this.workKJ = value; }
        }

        /// <summary>
        /// Gets or sets the net race ID.
        /// </summary>
        /// <value>The net race ID.</value>
        [XmlElement]
        public int NetRaceID
        {
            get { return this.raceID; }
            set { this.raceID = value; }
        }
                
        /// <summary>
        /// Gets or sets the time zone.
        /// </summary>
        /// <value>The time zone.</value>
        [XmlElement]
        public int TimeZone
        {
            get { return this.timeZone; }
            set { this.timeZone = value; }
        }

        /// <summary>
        /// Gets or sets the sport ID.
        /// </summary>
        /// <value>The sport id.</value>
        [XmlElement]
        public int SportID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TrainingRecord"/> is part of track passage.
        /// </summary>
        /// <value><c>true</c> if passage; otherwise, <c>false</c>.</value>
        [XmlElement("passage")]
        public bool TrackPassage
        {
            get { return this.passage; }
            set { this.passage = value; }
        }

        /// <summary>
        /// Gets or sets the record ascent.
        /// </summary>
        /// <value>The record ascent.</value>
        [XmlElement("ascent")]
        public double RecordAscent
        {
            get { return this.ascent; }
            set { this.ascent = value; }
        }

        /// <summary>
        /// Gets or sets the record decent.
        /// </summary>
        /// <value>The record decent.</value>
        [XmlElement("descent")]
        public double RecordDecent
        {
            get { return this.descent; }
            set { this.descent = value; }
        }

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        [XmlElement("device")]
        public string DeviceName
        {
            get { return this.deviceName; }
            set { this.deviceName = value; }
        }

        /// <summary>
        /// Gets or sets the race time in seconds.
        /// </summary>
        /// <value>The race time in seconds.</value>
        [XmlElement("racetime")]
        public double RaceTimeInSeconds
        {
            get
            {
                return this.raceTime.TotalSeconds;
            }
            set
            {
                this.raceTime = TimeSpan.FromSeconds(value);
            }
        }

        /// <summary>
        /// Gets or sets the energy.
        /// </summary>
        /// <value>The energy.</value>
        [XmlElement("kj")]
        public int Energy
        {
            get { return this.energy; }
            set { this.energy = value; }
        }

        /// <summary>
        /// Gets or sets the track rating.
        /// </summary>
        /// <value>The track rating.</value>
        [XmlElement("trackrate")]
        public int TrackRating
        {
            get { return this.trackRate; }
            set
            {
                // Ratings outside 1..5 are dropped silently and the previous value is kept. A
                // record therefore never gets back to the initial 0 once it has been rated.
                if (value < 1 || value > 5)
                    return;
                this.trackRate = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [track record].
        /// </summary>
        /// <value><c>true</c> if [track record]; otherwise, <c>false</c>.</value>
        [XmlElement("trackrec")]
        public bool TrackRecord
        {
            get { return this.trackRec; }
            set { this.trackRec = value; }
        }

        /// <summary>
        /// Gets or sets the track ID.
        /// </summary>
        /// <value>The track ID.</value>
        [XmlElement("track")]
        public int TrackID
        {
            get { return this.trackID; }
            set { this.trackID = value; }
        }

        /// <summary>
        /// Gets or sets the workout id (if working out)
        /// </summary>
        /// <value>The workout id.</value>
        [XmlElement("workoutid")]
        public int WorkoutID
        {
            get { return this.workoutID; }
            set { this.workoutID = value; }
        }

        /// <summary>
        /// Gets or sets the user nick.
        /// </summary>
        /// <value>The user nick.</value>
        [XmlElement("user")]
        public string UserNick
        {
            get { return this.userNick; }
            set { this.userNick = value; }
        }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        /// <value>The user ID.</value>
        [XmlElement("userId")]
        public int UserId { get; set; }

        /// <summary>
        /// Gets or sets the record start.
        /// </summary>
        /// <value>The record start in UTC converted to string.</value>
        [XmlElement("start")]
        public string RecordStart
        {
            get { return this.start; }
            set { this.start = value; }
        }

        /// <summary>
        /// Gets or sets the record distance.
        /// </summary>
        /// <value>The record distance.</value>
        [XmlElement("dist")]
        public double RecordDistance
        {
            get { return this.dist; }
            set { this.dist = value; }
        }

        /// <summary>
        /// Gets the samples.
        /// </summary>
        /// <value>The samples.</value>
        [XmlArray("samples")]
        public List<TrainingRecordSample> Samples
        {
            get
            {
                return this.manager;
            }
        }

        /// <summary>
        /// Gets the pauses.
        /// </summary>
        /// <value>The pauses.</value>
        [XmlArray("TrainingPauses")]
        public List<TrainingRecordPause> TrainingPauses
        {
            get
            {
                return this.pauses;
            }
        }

        /// <summary>
        /// Element names come from the property names here, so renaming Splits or Sections changes
        /// the XML.
        /// </summary>
        [XmlArray]
        public List<TrackRecordSplit> Splits { get { return this.splitTimes; } }

        [XmlArray]
        public List<TrainingRecordSection> Sections { get { return this.sections; } }

        /// <summary>
        /// Writes to XML to stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void ToXmlStream(System.IO.Stream stream)
        {
            // Renumbers the values of each sample to 1..n just before writing, so the "ord"
            // attributes stay gapless even after values were added or removed.
            foreach (TrainingRecordSample item in manager)
                item.UpdateIndexes();

            XmlSerializer ser = new XmlSerializer(typeof(TrainingRecord));
            ser.Serialize(stream, this);
        }

        public static TrainingRecord FromActivity(ActivityData activity)
        {
            // A null activity gives null rather than an exception.
            if (activity == null) return null;

            // The byte cast keeps only the low 8 bits of the sport id, so 300 would be stored as
            // 44. The ?? makes a null device name an empty element instead of an omitted one. Any
            // positive RouteId marks a track passage; 0 or negative does not.
            TrainingRecord rec = new TrainingRecord
            {
                UserId = activity.UserId,
                SportID = (byte)activity.SportId,
                RecordStart = Sydenor.Backend.Utils.DateTimeUtils.FormatActivityRecordDateTimeUtc(activity.StartTimeUtc),
                RecordDistance = activity.Distance,
                DeviceName = XmlUtils.RemoveInvalidXmlCharacters(activity.DeviceName) ?? string.Empty, // solve invalid charcters in the xml by removing them https://msdn.microsoft.com/en-us/library/aa738615(v=vs.71).aspx
                TrackPassage = activity.RouteId > 0,
                TrackID = activity.RouteId,
                TrainingName = activity.Name,
                NetRaceID = activity.EventId,
                RecordAscent = activity.Climb,
            };

            // Training types not listed here throw, so a new ActivityTrainingType needs a case
            // before it can be converted. The outdoor base type is never produced by this method.
            switch (activity.TrainingType)
            {
                case ActivityTrainingType.FreeRide:
                    rec.ActivityBaseType = TrainingRecordActivityBaseType.freeride;
                    break;
                case ActivityTrainingType.FTPTest:
                    rec.ActivityBaseType = TrainingRecordActivityBaseType.ftptest;
                    break;
                case ActivityTrainingType.OnlineRace:
                    rec.ActivityBaseType = TrainingRecordActivityBaseType.onlinerace;
                    break;
                case ActivityTrainingType.Route:
                    rec.ActivityBaseType = TrainingRecordActivityBaseType.route;
                    break;
                case ActivityTrainingType.Workout:
                    rec.ActivityBaseType = TrainingRecordActivityBaseType.workout;
                    break;
                default:
                    throw new ArgumentException("Unknown trainingType: " + activity.TrainingType.ToString());
            }

            // Unlisted activity types have no default branch. For them activityType keeps its
            // default value, which is the first enum member, warmup.
            switch (activity.ActivityType)
            {
                case Sydenor.Backend.Activity.ActivityType.Normal:
                    rec.activityType = TrainingRecordActivityType.normal;
                    break;
                case Sydenor.Backend.Activity.ActivityType.Cooldown:
                    rec.activityType = TrainingRecordActivityType.cooldown;
                    break;
                case Sydenor.Backend.Activity.ActivityType.Warmup:
                    rec.activityType = TrainingRecordActivityType.warmup;
                    break;
            }

            // For non-race activities raceTime stays zero and CalculationVersion stays unset, so
            // both serialize as 0.
            if (activity.Race)
            {
                rec.RaceTimeInSeconds = activity.TotalTime;
                rec.CalculationVersion = activity.CurrentFormula ? 1 : 0; // should be 1 for new races
            }
            
            // Each null collection on the activity is skipped and leaves the matching list empty.
            if (activity.Laps != null)
                rec.Sections.AddRange(activity.Laps.Select(TrainingRecordSection.FromActivityLap));

            if (activity.Splits != null)
                rec.Splits.AddRange(activity.Splits.Select(s => new TrackRecordSplit(s.Distance, s.Time)));

            // Every timeseries entry becomes one sample for its attribute, in the order the
            // Timeseries collection enumerates.
            if (activity.Timeseries != null)
                rec.Samples.AddRange(activity.Timeseries
                    .Where(kv => kv.Key != SydenorAttribute.RealityLevel) // reality level samples should be ignored
                    .Select(kv => TrainingRecordSample.FromActivityTimeseries(kv.Key, kv.Value)));

            if (activity.Pauses != null)
                rec.TrainingPauses.AddRange(activity.Pauses.Select(TrainingRecordPause.FromActivityPause));

            return rec;
        }

        /// <summary>
        /// XmlSerializer writes these member names as text, so renaming or re-casing a member
        /// changes the stored XML and stops older XML from deserializing.
        /// </summary>
        public enum TrainingRecordActivityBaseType
        {
            freeride,
            route,
            workout,
            ftptest,
            onlinerace,
            outdoor
        }

        public enum TrainingRecordActivityType
        {
            warmup,
            cooldown,
            normal
        }
    }

    /// <summary>
    /// Element name used for each pause inside the TrainingPauses array.
    /// </summary>
    [XmlType("Pause")]
    public class TrainingRecordPause
    {
        public double Start { get; set; }
        public double Duration { get; set; }

        public static TrainingRecordPause FromActivityPause(ActivityPauseData apause)
        {
            return new TrainingRecordPause
            {
                Start = apause.StartTime,
                Duration = apause.Duration
            };
        }
    }
}
