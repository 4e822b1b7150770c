/*
 * Shows challenge badges as images in a single-row grid of 90x90 cells, with a gray "no completed
 * challenges" label until the first badge is added. AddChallengeBadge hides that label on every
 * call. It stops creating images once the grid holds BadgeDisplayLimit children.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;

namespace Sydenor.UI.UserProfile
{
		public class UserCompletedChallengesView : UIView
	{
		/// <summary>
		/// Public so other screens can compare challenge counts with it, as the Apple TV profile
		/// screen does.
		/// </summary>
		public const int BadgeDisplayLimit = 4;

        private static readonly Vector2 cellSize = new Vector2(90f, 90f);

		private UIRect badgeGrid;
		private GridLayoutGroup layout;
		private UILabel noCompletedChallengesLabel;


		protected override void Initialize()
		{
			base.Initialize();
			badgeGrid = UIRect.Create<UIRect>(this.transform);
			layout = badgeGrid.AddComponent<GridLayoutGroup>();
			// One fixed row keeps every badge on a single line; four badges span 4*90 + 3*29 = 447
			// units.
			layout.constraint = GridLayoutGroup.Constraint.FixedRowCount;
			layout.constraintCount = 1;
			layout.cellSize = cellSize;
			layout.spacing = new Vector2(29, 0f);
			
			noCompletedChallengesLabel = LabelFactory.Create(this.transform, 16, Fonts.WorkSansBold);
			noCompletedChallengesLabel.Color = Colors.Gray;
			noCompletedChallengesLabel.Text = I18n.Other.Get("userProfileNoCompletedChallenges");
		}

		public void AddChallengeBadge(string challengeBadgeUrl)
		{
			noCompletedChallengesLabel.Active = false;

			// Checked against existing children, so a fifth or later URL is dropped, though the
			// label is still hidden.
			if (badgeGrid.transform.childCount >= BadgeDisplayLimit) {
				return;
			}

			var image = UIRect.Create<Sydenor.UI.Common.UICachedImageView>(badgeGrid.transform);
			image.Url = challengeBadgeUrl;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();
			
			badgeGrid.Size = this.Size;
			noCompletedChallengesLabel.Size = new Vector2(Width, Height / 2);
			noCompletedChallengesLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
		}
	}
}
