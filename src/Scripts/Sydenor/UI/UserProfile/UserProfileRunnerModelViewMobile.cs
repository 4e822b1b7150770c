/*
 * Mobile runner model: size 180 with its own position, keeping the base class rotation.
 */
using UnityEngine;

using PeldaRia.UI;

namespace Sydenor.UI.UserProfile
{
	public class UserProfileRunnerModelViewMobile : UserProfileRunnerModelViewBase
	{
	  	protected override int GetModelSize()
	    {
	    	return 180;
	  	}

	  	protected override Vector3 GetModelPosition()
	  	{
	    	return new Vector3(140, -410, -1000);
	  	}
	}
}
