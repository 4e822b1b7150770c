/*
 * Mobile variant of the info view, with a smaller 70-unit avatar, a 3-unit border and input rows
 * starting at 105.
 */
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
	public class UserInfoViewMobile : UserInfoViewBase
	{
		protected override float InputFieldsTop { get; } = 105;


		protected override void Initialize()
		{
			base.Initialize();

			Avatar.BorderWidth = 3;
			Avatar.Size = new Vector2(70, 70);
		}
	}
}
