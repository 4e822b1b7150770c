/*
 * Mobile version of the profile screen. It supplies mobile title, info and model views and shrinks
 * the model and career widgets. Its layout runs the base layout first and then overrides
 * positions. The career label, progress bar and logo are stacked over the model view, and the
 * badge strip sits below a shorter info block.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    /// <summary>
    /// Screen that displays information about the logged in user for the mobile platform.
    /// </summary>
    public class UserProfileScreenMobile : UserProfileScreenBase
    {
        protected override UserInfoViewBase CreateUserInfoView()
        {
            return UIRect.Create<UserInfoViewMobile>(transform);
        }

        protected override BaseModelView CreateModelView()
        {
            if (controller.CurrentSportProfile == SportProfile.Cycling)
            {
                return UIRect.Create<UserProfileRiderModelViewMobile>(transform);
            }
            
            return UIRect.Create<UserProfileRunnerModelViewMobile>(transform);
        }

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewMobile>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();

            ModelView.Size = new Vector2(250, 449);

            // Scales the base 445 by 50 logo to 60 percent, giving 267 by 30.
            CareerLevelLogo.Size *= 0.6f;
            CareerProgress.Size = new Vector2(250, 11);
            CareerLevelLabel.FontSize = 20;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Overrides the 394 height set by the base layout.
            UserInfo.Height = 309;
            UserInfo.Layout(0.5f, 0, 1, 0, 0, Title.GetHeight(), 20, 0);
            UserCompletedChallenges.Size = new Vector2(447, 90);

            UserCompletedChallenges.Top = UserInfo.Bottom + 50;
            UserCompletedChallenges.Left = UserInfo.Left;

            ModelView.Layout(0.5f, 0, 0, 0, 259, Title.GetHeight(), 0, 0);
            // The all-badges button is right-aligned 10 units inside the badge strip instead of
            // centered under it as in the base layout.
            AllBadgesButton.Right = UserCompletedChallenges.Right - 10;
            AllBadgesButton.Top = UserCompletedChallenges.Bottom + 40;
            
            // The progress bar is first centered horizontally on the model so the label can take
            // its left edge. Its vertical position is then reset to 5 units below the label.
            CareerProgress.CenterX = ModelView.CenterX;
            CareerProgress.Bottom = ModelView.Top;
            
            CareerLevelLabel.Left = CareerProgress.Left;
            CareerLevelLabel.Top = ModelView.Top + 20;
            CareerProgress.Top = CareerLevelLabel.Bottom + 5;
            CareerLevelLogo.Center = ModelView.Center;
        }
    }
}
