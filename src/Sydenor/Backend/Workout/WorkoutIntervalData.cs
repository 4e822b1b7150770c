using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Workout
{
    public class WorkoutIntervalData : BaseData
    {
        public string Text;
        public float PrimaryValue;
        public float SecondaryValue;
        public float MediaTime;
        public float Duration;
        public int Order;
    }
}
