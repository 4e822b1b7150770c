/*
 * Mobile model setup screen: it creates the mobile title view and a rider or runner model view
 * chosen by sport profile, and sets the model view to 250x449. During layout it offsets the model
 * view by the title height, centers the career level logo on it and aligns the bike toggle, when
 * present, with the logo.
 */
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
	public class ModelSetupScreenMobile : ModelSetupScreenBase
	{
		protected override void Initialize()
		{
			base.Initialize();
			ModelView.Size = new Vector2(250, 449);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
            ModelView.Layout(0.5f, 0f, 0f, 0f, 259, titleView.GetHeight(), 0f, 0f);
            CareerLevelLogo.Center = ModelView.Center;
			
			// The bike toggle is optional and only exists on some screens.
			if (bikeToggleBar != null) {
				bikeToggleBar.CenterX = CareerLevelLogo.CenterX;
			}
		}

		protected override TitleViewBase CreateTitleView()
		{
			return UIRect.Create<TitleViewMobile>(this.transform);
		}

		protected override BaseModelView CreateModelView()
		{
			if (Controller.CurrentSportProfile == Sydenor.Backend.User.Settings.SportProfile.Cycling) {
				return UIRect.Create<UserProfileRiderModelViewMobile>(this.transform);
			} else {
				return UIRect.Create<UserProfileRunnerModelViewMobile>(this.transform);
			}
		}
	}
}
