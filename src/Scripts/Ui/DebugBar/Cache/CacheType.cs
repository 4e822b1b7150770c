/*
 * Cache categories in the debug bar: routes, workouts, challenges, activities, AR and user.
 */
namespace Sydenor.UI.DebugBar.Cache
{
	public enum CacheType
	{
		Routes,
		Workouts,
		Challenges,
		Activities,
		AR,
		User
	}
}
