/*
 * Device statistics for an activity, sent as JSON in the "statisticdata" parameter when it is
 * imported. The DataMember attributes give snake_case names such as "trainer_type". Trainer type
 * is nullable, most sources are string arrays, and resistance has a single string source.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityStatisticData
    {
        [DataMember(Name = "trainer_type")] public int? TrainerType;

        [DataMember(Name = "sensors")] public List<ActivityStatisticSensorData> Sensors;   
        
        [DataMember(Name = "power_source")] public string[] PowerSource;
        
        [DataMember(Name = "cadence_source")] public string[] CadenceSource;
        
        [DataMember(Name = "heartrate_source")] public string[] HeartRateSource;
        
        [DataMember(Name = "resistance_source")] public string ResistanceSource;

        [DataMember(Name = "speed_source")] public string[] SpeedSource;

        [DataMember(Name = "speed_to_power")] public bool IsSpeedToPower;

        [DataMember(Name = "ar")] public bool IsAR;
    }
}
