/*
 * Uses the base rider model size, position and rotation unchanged.
 */
namespace Sydenor.UI.UserProfile
{
	public class UserProfileRiderModelViewDesktop : UserProfileRiderModelViewBase
	{
		
	}
}
