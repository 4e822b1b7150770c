/*
 * Mobile rider model: size 190 with its own position, keeping the base class rotation.
 */
using UnityEngine;

using PeldaRia.UI;

namespace Sydenor.UI.UserProfile
{
	public class UserProfileRiderModelViewMobile : UserProfileRiderModelViewBase
	{
		 protected override int GetModelSize() {
	    	return 190;
	  	}

	  	protected override Vector3 GetModelPosition()
	  	{
	    	return new Vector3(100, -410, -1000);
	  	}
	}
}
