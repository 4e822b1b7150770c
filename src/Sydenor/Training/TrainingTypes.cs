/*
 * Contract for one training session: TrainingState names four states, Start, Pause, Resume and
 * Finish each return a bool, and StateChanged passes the training whose state changed.
 */
using System;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Training.Timer;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Training
{
    public interface ITraining
    {
        SportProfile Sport { get; }

        TrainingState State { get; }

        DateTime StartTimeUtc { get; }

        TrainingTimer Timer { get; }

        ActivityImportData ActivityImport { get; }

        double Time { get; }

        bool IsPrepared { get; }

        bool IsRunning { get; }

        bool IsPaused { get; }

        bool IsFinished { get; }

        bool InProgress { get; }

        int MinActivityDuration { get; }

        event Action<ITraining> StateChanged;

        bool Start();

        bool Pause();

        bool Resume();

        bool Finish();

        ActivityData CreateActivity();
    }

    /// <summary>
    /// Prepared is 0, so a default TrainingState reads as Prepared.
    /// </summary>
    public enum TrainingState
    {
        Prepared = 0,
        Running = 1,
        Paused = 2,
        Finished = 3
    }
}
