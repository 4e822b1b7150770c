/*
 * Uses the base runner model size, position and rotation unchanged.
 */
namespace Sydenor.UI.UserProfile
{
	public class UserProfileRunnerModelViewDesktop : UserProfileRunnerModelViewBase
	{
		
	}
}
