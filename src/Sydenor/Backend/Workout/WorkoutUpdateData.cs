using System.Runtime.Serialization;

namespace Sydenor.Backend.Workout
{
    public class WorkoutUpdateData
    {
        [DataMember(Name = "name")]
        public string Name;
        [DataMember(Name = "description")]
        public string Description;
    }
}
