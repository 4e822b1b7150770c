/*
 * Wraps the two TrainingPeaks API operations for a user id fixed at construction. Importing lets
 * every exception pass to the caller. Fetching the workout list turns each failure except the
 * not-authorized one into a null result, so callers get a list, null, or
 * ApiNotAuthorizedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.TrainingPeaks
{
    public class TrainingPeaksManager
    {
        private readonly int userId;

        public TrainingPeaksManager(int userId)
        {
            this.userId = userId;
        }

        public async Task<WorkoutData> ImportTrainingPeaksWorkoutById(int wodid, CancellationToken token)
        {
            return await new ApiOperationImportTrainingPeaksWorkout(userId, wodid).SendAsync(token, false);
        }

        public async Task<IReadOnlyList<TrainingPeaksData>> GetTrainingPeaksWorkoutsOfDay(bool includeUnsupported, CancellationToken token)
        {
            try {
                return await new ApiOperationGetTrainingPeaksWorkoutsOfDay(userId, includeUnsupported)
                    .SendAsync(token, true);
            } catch (ApiNotAuthorizedException e) {
                // This catch must stay before the general one, or the not-authorized case would be
                // turned into null like every other failure.
                throw e; // need to distinguish this exception from all others 
            } catch (Exception e) {
                // If cancellation surfaces as an exception it also ends here, so a cancelled fetch
                // returns null.
                return null;
            }
        }
    }
}
