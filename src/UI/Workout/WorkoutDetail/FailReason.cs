/*
 * Workout detail failure reasons; unlike the dashboard enum, ArDataDownloadFailed is value 2 here.
 */
namespace Sydenor.UI.Workout.WorkoutDetail
{
    public enum FailReason
	{
		SubscriptionCheckFailed,
		RouteCheckFailed,
		ArDataDownloadFailed,
	}
}
