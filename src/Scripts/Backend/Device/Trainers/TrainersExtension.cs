/*
 * A trainer counts as classic when its class matches classic_general, ignoring case; a null class
 * does not count.
 */
using System;

namespace Sydenor.Backend.Device.Trainers.Extensions
{
    public static class TrainersExtension
    {
        private const string ClassicGeneral = "classic_general";

        public static bool IsClassicTrainer(this TrainerData data)
        {
            return data.Class?.Equals(ClassicGeneral, StringComparison.OrdinalIgnoreCase) ?? false;
        }
    }
}
