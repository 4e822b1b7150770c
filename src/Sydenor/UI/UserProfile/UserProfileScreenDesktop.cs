/*
 * Desktop version of the profile screen. It supplies desktop title and info views, picks a rider
 * or runner model from the sport profile, sizes the model, and adds keyboard or gamepad
 * navigation. Navigation is rebuilt in Start and again whenever badges are set. This is because
 * whether the all-badges button is active decides if it joins the focus graph.
 */
using System.Collections.Generic;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Models;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    /// <summary>
    /// Screen that displays information about the logged in user for the desktop platform.
    /// </summary>
    public class UserProfileScreenDesktop : UserProfileScreenBase
    {
        private UINavigation Navigation;

        protected override void Start()
        {
            base.Start();
            UpdateNavigation();
        }

        protected override void Initialize()
        {
            base.Initialize();
            

            ModelView.Size = new Vector2(250, 520);

            Navigation = this.AddComponent<UINavigation>();
            // Uses the same depth as the widgets the base class moves to z -2000.
            Navigation.PositionZ = -2000;
        }
        
        protected override UserInfoViewBase CreateUserInfoView()
        {
            return UIRect.Create<UserInfoViewDesktop>(transform);
        }

        protected override BaseModelView CreateModelView()
        {
            if (controller.CurrentSportProfile == SportProfile.Cycling)
            {
                return UIRect.Create<UserProfileRiderModelViewDesktop>(transform);
            }
            
            return UIRect.Create<UserProfileRunnerModelViewDesktop>(transform);
        }

        protected override TitleViewBase CreateTitleView()
        {
            return UIRect.Create<TitleViewDesktop>(transform);
        }

        public override void SetChallengeBadges(List<ChallengeData> challenges)
        {
            base.SetChallengeBadges(challenges);
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            Navigation.Clear();

            var titleAnchor = Navigation.Add(Title.CloseButton.ButtonComponent);
            var weightAnchor = Navigation.Add(UserInfo.WeightInput.InputFieldComponent);
            var heightAnchor = Navigation.Add(UserInfo.HeightInput.InputFieldComponent);
            var ftpAnchor = Navigation.Add(UserInfo.FtpInput.InputFieldComponent);
            var editModelAnchor = Navigation.Add(editModelButton.ButtonComponent);
            // The badges button joins navigation only while it is active, and SetChallengeBadges
            // hides it when there are four or fewer badges.
            var completedChallengesAnchor = AllBadgesButton.ActiveInHierarchy
                ? Navigation.Add(AllBadgesButton.ButtonComponent)
                : null;

            weightAnchor
                .Down(heightAnchor)
                .Up(titleAnchor);

            heightAnchor
                .Down(ftpAnchor)
                .Up(weightAnchor);

            ftpAnchor
                .Down(editModelAnchor)
                .Up(heightAnchor);

            // Pressing up from the title wraps to the bottom-most control: the badges button when
            // it is present, otherwise the edit-model button.
            titleAnchor
                .Left(weightAnchor)
                .Right(editModelAnchor)
                .Down(weightAnchor)
                .Up(completedChallengesAnchor ?? editModelAnchor);

            // Pressing down from the edit-model button goes to the badges button, or wraps to the
            // title when there is none.
            editModelAnchor
                .Left(ftpAnchor)
                .Right(titleAnchor)
                .Down(completedChallengesAnchor ?? titleAnchor)
                .Up(ftpAnchor);

            // When the badges button is inactive its anchor is null, and this whole chain is
            // skipped.
            completedChallengesAnchor
                ?.Right(editModelAnchor)
                .Up(editModelAnchor)
                .Down(titleAnchor)
                .Left(editModelAnchor);

            Navigation.Default = titleAnchor;
            Navigation.UpdateTopology();
        }
    }
}
