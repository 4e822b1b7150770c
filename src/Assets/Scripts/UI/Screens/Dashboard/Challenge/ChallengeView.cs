/*
 * Builds a dark card for one challenge. Initialize creates the title, description, rider count,
 * time-left text, logo, join button and a status label; LayoutChildren places them; UpdateView
 * fills them from a ChallengeData. The join button reports the Id stored by the latest UpdateView
 * call through RegisterButtonClicked, so UpdateView must run before a click carries a meaningful
 * Id. The challenge's completed and signed flags decide whether the status label and the join
 * button show.
 */
using Sydenor.Backend.Challenge;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using System;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengeView : UIView
    {
        public int ChallengeId { get; private set; }
        /// <summary>
        /// Callback raised with ChallengeId when the join button is clicked; if nothing is
        /// assigned, the click does nothing.
        /// </summary>
        public Action<int> RegisterButtonClicked;

        private UILabel titleLabel;
        private UILabel descriptionLabel;
        private UILabel registeredUsersLabel;
        private UILabel timeInfoLabel;
        private UILabel progressInfoLabel;
        private UICachedImageView logoImage;

        public UIButton JoinButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Black80;

            titleLabel = LabelFactory.Create(transform, 25, FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Size = new Vector2(260, 45);
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            // Best fit shrinks long titles between 25 and 19 points to fit the 260 by 45 box
            // before truncation cuts off what still does not fit.
            titleLabel.ResizeTextForBestFit = true;
            titleLabel.ResizeTextMaxSize = 25;
            titleLabel.ResizeTextMinSize = 19;
            descriptionLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Color = Colors.LightGray;
            descriptionLabel.Size = new Vector2(224, 90);
            descriptionLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            descriptionLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

            descriptionLabel.Alignment = TextAnchor.UpperLeft;

            registeredUsersLabel = LabelFactory.Create(transform, 36, FontTypeFace.Proportional);
            registeredUsersLabel.ResizeTextMaxSize = 36;
            registeredUsersLabel.name = "registeredUsersLabel";
            registeredUsersLabel.Color = Colors.White;
            registeredUsersLabel.Size = new Vector2(230, 44);
            registeredUsersLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            registeredUsersLabel.ResizeTextForBestFit = true;
            registeredUsersLabel.Alignment = TextAnchor.MiddleLeft;

            JoinButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("joinButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
            JoinButton.name = "JoinButton";
            // The lambda reads ChallengeId at click time, not when it is created, so this one
            // listener follows every later UpdateView.
            JoinButton.OnClick.AddListener(() => { RegisterButtonClicked?.Invoke(ChallengeId); });

            logoImage = UIRect.Create<UICachedImageView>(transform, "logoImage");
            logoImage.Size = new Vector2(82, 87);

            timeInfoLabel = LabelFactory.Create(transform, 19, FontTypeFace.Proportional);
            timeInfoLabel.name = "titleLabel";
            timeInfoLabel.Color = Colors.LightGray;
            timeInfoLabel.Size = new Vector2(82, 18);


            progressInfoLabel = LabelFactory.Create(transform, I18n.Dashboard.Get("challengesYouAreRegistered"), 16, FontTypeFace.Proportional);
            progressInfoLabel.name = "progressInfoLabel";
            progressInfoLabel.Color = Colors.White;
            // Stays hidden until UpdateView finds the challenge completed or signed.
            progressInfoLabel.Hidden = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Layout(0.37f, 0.12f, 0, 0, 0, 0, 0, 0);
            descriptionLabel.Layout(0.37f, 0.31f, 0, 0, 0, 0, 0, 0);
            registeredUsersLabel.Layout(0.06f, 0.75f, 0, 0, 0, 0, 0, 0);
            JoinButton.Layout(1, 1, 1, 1, 0, 0, 25, 20);
            JoinButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            logoImage.Layout(0.13f, 0.12f, 0, 0, 0, 0, 0, 0);
            timeInfoLabel.Layout(0.13f, 0.55f, 0, 0, 0, 0, 0, 0);
            // The status label takes the same placement arguments as the join button, is shrunk to
            // its text, then is centered vertically on the rider count line.
            progressInfoLabel.Layout(1, 1, 1, 1, 0, 0, 25, 20);
            progressInfoLabel.TrimSize();
            progressInfoLabel.CenterY = registeredUsersLabel.CenterY;
        }

        public void UpdateView(ChallengeData challenge)
        {
            ChallengeId = challenge.Id;
            logoImage.Url = challenge.LogoUrl;
            titleLabel.Text = challenge.Title;
            if (challenge.Descshort != null)
            {
                descriptionLabel.Text = HtmlUtils.StripHtml(challenge.Descshort);
            }
            // The singular key is used only for exactly one racer; zero and larger counts use the
            // plural key, and the count is passed as the format argument.
            registeredUsersLabel.Text = I18n.Dashboard.Get(challenge.RacersCount == 1 ? "challengesRider" : "challengesRiders", challenge.RacersCount);
            if (challenge.Status == ChallengeStatus.Planned)
            {
                // TimeSpan.Days truncates, so 1 day 20 hours gives 1 and picks the singular key; 0
                // and negative counts also take the singular key, because only values above 1 are
                // plural.
                int challengeDaysLeft = challenge.DateFrom.Subtract(System.DateTime.Now).Days;
                timeInfoLabel.Text = I18n.Dashboard.Get(challengeDaysLeft > 1 ? "challengesStartInDays" : "challengesStartInDay", challengeDaysLeft);
            }
            else
            {
                // Challenges that are not planned count down to DateTo instead, with the same
                // truncation and the same above-1 plural rule.
                int challengeDaysLeft = challenge.DateTo.Subtract(System.DateTime.Now).Days;
                timeInfoLabel.Text = I18n.Dashboard.Get(challengeDaysLeft > 1 ? "challengesDaysLeft" : "challengesDayLeft", challengeDaysLeft);
            }

            // Completed takes precedence over signed; when neither flag is set, the status label
            // is hidden.
            if (challenge.IsCompleted)
            {
                progressInfoLabel.gameObject.SetActive(true);
                progressInfoLabel.Text = I18n.Dashboard.Get("challengesChallengeCompleted");
            }
            else if (challenge.IsSigned)
            {
                progressInfoLabel.gameObject.SetActive(true);
                progressInfoLabel.Text = I18n.Dashboard.Get("challengesYouAreRegistered");
            }
            else
            {
                progressInfoLabel.Hidden = true;
            }

            // The join button is hidden whenever the user is signed, whether or not the challenge
            // is completed.
            JoinButton.gameObject.SetActive(!challenge.IsSigned);
        }
    }
}
