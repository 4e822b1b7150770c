/*
 * One sensor entry in ActivityStatisticData.Sensors. It holds identity fields (id, name,
 * manufacturer, model, serial), firmware, hardware and software revision strings, a protocol,
 * battery and location values, an attribute id array, and a trainer flag. Each field has a
 * snake_case DataMember name.
 */
using System;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityStatisticSensorData
    {
        [DataMember(Name = "id")]
        public string Id;

        [DataMember(Name = "name")]
        public string DeviceName;

        [DataMember(Name = "attributes")]
        public int[] Attributes;

        [DataMember(Name = "protocol")]
        public string Protocol;

        [DataMember(Name = "is_trainer")]
        public bool IsTrainer;

        [DataMember(Name = "battery")]
        public int Battery;

        [DataMember(Name = "manufacturer")]
        public string Manufacturer;

        [DataMember(Name = "model")]
        public string Model;

        [DataMember(Name = "serial")]
        public string Serial;

        [DataMember(Name = "fw_revision")]
        public string FwRevision;

        [DataMember(Name = "hw_revision")]
        public string HwRevision;

        [DataMember(Name = "sw_revision")]
        public string SwRevision;
        
        [DataMember(Name = "location")]
        public string Location;
    }
}
