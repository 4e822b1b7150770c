/*
 * Adapts the desktop profile screen for Apple TV by hiding the all-badges button and showing a
 * plain text label under the completed-challenges view instead. Initialize creates the label
 * hidden, SetChallengeBadges toggles it, and LayoutChildren places it after the base layout has
 * positioned UserCompletedChallenges.
 */
using System.Collections.Generic;
using Sydenor.Backend.Challenge;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile
{
    public class UserProfileScreenAppleTv : UserProfileScreenDesktop
	{
        private UILabel allChallengesLabel;
        
        protected override void Initialize()
        {
            base.Initialize();

            allChallengesLabel = LabelFactory.Create(this.transform, 19, FontTypeFace.Proportional);
            allChallengesLabel.Text = I18n.Other.Get("userSettingsAllBadgesLabel");
            allChallengesLabel.Active = false;
        }
		
		public override void SetChallengeBadges(List<ChallengeData> challenges)
		{
			base.SetChallengeBadges(challenges);
            
            AllBadgesButton.Active = false;
            // Shown only when the count exceeds BadgeDisplayLimit (4): 5 challenges show it, 4 do
            // not.
            allChallengesLabel.Active = challenges.Count > UserCompletedChallengesView.BadgeDisplayLimit;
		}

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            allChallengesLabel.TrimSize();
            allChallengesLabel.CenterX = UserCompletedChallenges.CenterX;
            allChallengesLabel.Top = UserCompletedChallenges.Bottom + 40;
        }
    }
}
