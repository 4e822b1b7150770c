namespace Sydenor.Backend.Workout
{
    public class WorkoutIntervalModificator
    {
        public WorkoutIntervalModificator(double time, float value)
        {
            ChangeTime = time;
            ChangeValue = value;
        }

        public double ChangeTime { get; private set; }

        public float ChangeValue { get; private set; }
    }
}
