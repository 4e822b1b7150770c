/*
 * Profile rider model: size 350 at a fixed position, turning about the vertical axis at 30 degrees
 * per second from 75 degrees.
 */
using Sydenor.UI.Common.Models;
using UnityEngine;

using PeldaRia.UI;

namespace Sydenor.UI.UserProfile
{
	public class UserProfileRiderModelViewBase : RiderModelView
	{
	  		protected override int GetModelSize() {
		    	return 350;
		  	}

		  	protected override Vector3 GetModelPosition()
		  	{
		    	return new Vector3(150, -500, -1000);
		  	}

      protected override Quaternion GetModelRotation()
      {
        return Quaternion.Euler(0, 75 + Time.time * 30, 0);
      }
	}
}
