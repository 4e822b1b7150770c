/*
 * Describes one lap of a training record as XML attributes: its name, start and end distance, and
 * start and end time. Distance and TimeLength are derived from these fields and are left out of
 * the XML. FromActivityLap copies an ActivityLapData into this form.
 */
using System.Xml.Serialization;

namespace Sydenor.Backend.Activity.OldModel
{
    public class TrainingRecordSection
    {
        private string name;
        private double startTime;
        private double endTime;
        private double distS;
        private double distE;

        [XmlIgnore]
        public double Distance
        {
            // Distance covered in the lap, for example a start of 1000 and an end of 2500 give
            // 1500.
            get { return distE - distS; }
        }

        [XmlAttribute]
        public double DistanceStart
        {
            get { return distS; }
            set
            {
                distS = value;
            }
        }

        [XmlAttribute]
        public double DistanceEnd
        {
            get { return distE; }
            set
            {
                distE = value;
            }
        }

        [XmlAttribute]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlAttribute]
        public double Start
        {
            get { return startTime; }
            set
            {
                // Negative times are clamped to 0, so -2 is stored as 0. End follows the same
                // rule.
                if (value < 0)
                    startTime = 0;
                else
                    startTime = value;
            }
        }

        [XmlAttribute]
        public double End
        {
            get { return endTime; }
            set
            {
                if (value < 0)
                    endTime = 0;
                else
                    endTime = value;
            }
        }

        [XmlIgnore]
        public double TimeLength
        {
            // Computed from the clamped times, so setting Start to -3 and End to 60 gives 60.
            get { return endTime - startTime; }
        }

        public static TrainingRecordSection FromActivityLap(ActivityLapData lap)
        {
            return new TrainingRecordSection
            {
                Name = lap.Name,
                DistanceEnd = lap.EndDistance,
                DistanceStart = lap.StartDistance,
                End = lap.EndTime,
                Start = lap.StartTime,
            };
        }
    }
}
