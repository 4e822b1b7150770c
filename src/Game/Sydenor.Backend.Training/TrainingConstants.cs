namespace Sydenor.Backend.Training
{
    public static class TrainingConstants
    {
        /// <summary>
        /// Milliseconds in a second.
        /// </summary>
        public const int MilliInSec = 1000;
    }
}
