/*
 * Represents one recorded attribute channel of a training record in XML. A sample carries the
 * attribute as a numeric atrID, a sampling interval and an ordered list of values.
 * FromActivityTimeseries builds a sample from a list of doubles. UpdateIndexes numbers the values
 * so that each serialized value carries its position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Sydenor.Backend.Activity.OldModel
{
    public class TrainingRecordSample
    {
        private List<TrainingRecordSampleValue> values;
        /// <summary>
        /// Defaults to 1000, the same value the setter falls back to when it is given zero.
        /// </summary>
        private int samplingInterval = 1000;
        private SydenorAttribute atribute = SydenorAttribute.HeartRate;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrainingRecordSample"/> class.
        /// </summary>
        public TrainingRecordSample()
        {
            values = new List<TrainingRecordSampleValue>();
        }
        public TrainingRecordSample(SydenorAttribute attribute):this()
        {
            this.Atribute = attribute;
        }

        /// <summary>
        /// Numbering starts at 1, so three values get ord 1, 2 and 3. It has to run again after
        /// values are added or removed, which TrainingRecord.ToXmlStream does before serializing.
        /// </summary>
        internal void UpdateIndexes()
        {
            for (int i = 0; i < values.Count; i++)
            {
                values[i].SampleOrder = i + 1;
            }
        }

        /// <summary>
        /// Gets or sets the atribute.
        /// </summary>
        /// <value>The atribute.</value>
        [XmlIgnore]
        public SydenorAttribute Atribute
        {
            get { return atribute; }
            set { atribute = value; }
        }

        /// <summary>
        /// Serialized form of Atribute. Reading XML casts any integer straight to the enum.
        /// </summary>
        [XmlAttribute("atrID")]
        public int AtributeID
        {
            get { return (int)atribute; }
            set
            {
                atribute = (SydenorAttribute)value;
            }
        }

        /// <summary>
        /// Gets or sets the sampling interval.
        /// </summary>
        /// <value>The sampling interval.</value>
        [XmlElement("interval")]
        public int SamplingInterval
        {
            get { return samplingInterval; }
            set
            {
                // Zero resets the interval to the default of 1000, and negative values are made
                // positive, so -500 becomes 500.
                if (value == 0)
                    samplingInterval = 1000;
                else
                    samplingInterval = Math.Abs(value);
            }
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>The values.</value>
        [XmlArray("vals")]
        public List<TrainingRecordSampleValue> Values
        {
            get { return values; }
        }

        internal static TrainingRecordSample FromActivityTimeseries(SydenorAttribute attribute, IList<double> values)
        {
            TrainingRecordSample sample = new TrainingRecordSample();
            
            sample.Atribute = attribute;

            // A null list produces a sample with no values instead of an exception.
            if (values != null)
            {
                sample.Values.AddRange(values.Select(v => new TrainingRecordSampleValue(v)));
                sample.UpdateIndexes();
            }

            return sample;
        }
    }

    [XmlType("sval")]
    public class TrainingRecordSampleValue
    {
        private int order;
        /// <summary>
        /// Starts as NaN, so an entry whose val attribute is never set holds NaN rather than zero.
        /// </summary>
        private double recValue = double.NaN;

        public TrainingRecordSampleValue()
        { }

        public TrainingRecordSampleValue(double recValue)
        {
            this.recValue = recValue;
        }

        [XmlAttribute("ord")]
        public int SampleOrder
        {
            get { return order; }
            set { order = value; }
        }

        [XmlAttribute("val")]
        public double RecordValue
        {
            get { return recValue; }
            set { recValue = value; }
        }
    }
}
