namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// A workout was loaded, imported or changed.
    /// </summary>
    public class WorkoutRefreshedMessage
    {
        /// <summary>
        /// The same instance that was passed to ItemsDao.AddOrUpdate.
        /// </summary>
        public WorkoutData Workout { get; }

        public WorkoutRefreshedMessage(WorkoutData workout)
        {
            Workout = workout;
        }
    }
}
