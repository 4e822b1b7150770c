/*
 * Holds plain data objects: TrackRecordSplit keeps one split's time and distance, which are
 * written as the XML attributes "time" and "dist", and TrainingFtpResult carries a success flag
 * together with a float value.
 */
namespace Sydenor.Backend.Activity.OldModel
{
	using System;
	using System.Xml.Serialization;

	public class TrackRecordSplit
    {
        private double time;
        private double dist;

        public TrackRecordSplit() {}

        /// <summary>
        /// Distance comes first and time second, the reverse of the field order.
        /// </summary>
        public TrackRecordSplit(double dst, double tm)
        {
            time = tm;
            dist = dst;
        }

        [XmlAttribute("time")]
        public double TimeInSeconds
        {
            get => time;
            set => time = value;
        }

        /// <summary>
        /// Gives a TimeSpan view of the same seconds field and is kept out of the XML, so only the
        /// "time" attribute is written.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Time
        {
            get => TimeSpan.FromSeconds(time);
            set => time = value.TotalSeconds;
        }

        [XmlAttribute("dist")]
        public double Distance
        {
            get => dist;
            set => dist = value;
        }
    }
    
    
	public class TrainingFtpResult
	{
		public bool success { get; set; }
		public float newvalue { get; set; }
	}
}
