/*
 * Tappable rating row that uses larger stars and 30-unit spacing; each star gets a Button whose
 * clicks report and display a 1-based rating.
 */
using System;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Rating {

	public class InteractiveRatingView : RatingView {

		private const int space = 30;

		public Action<int> RatingChangedAction { get; set; }

		protected override string StarPath { get { return "Images/Icons/bigicon-star"; } }

		protected override int Space { get { return space; } }

		public Button[] Buttons { get; private set; } = new Button[MaxRating];

		public void SetIconSize(Vector2 size) {
			for(int i = 0; i < MaxRating; i++) {
				GetStarImage(i).Size = size;
			}

			TrimSize();
		}

		protected override void Initialize() {
			base.Initialize();

			for(int i = 0; i < MaxRating; i++) {
				UIImageView star = GetStarImage(i);
				star.SetCornerRadius(star.Height / 2);
				star.AddComponent<MouseOverPointer>();

				Button button = star.AddComponent<Button>();

				int rating = i;

				// The rating is the star's sibling position at click time plus one;
				// RatingChangedAction runs before SetRating recolours the stars.
				button.onClick.AddListener(() => RatingChangedAction?.Invoke(this.GetIndex(star.transform) + 1));
				button.onClick.AddListener(() => SetRating(this.GetIndex(star.transform) + 1));

				Buttons[rating] = button;
			}
		}

		private int GetIndex(Transform t) {
			for(int i = 0; i < transform.childCount; i++) {
				if(transform.GetChild(i) == t) {
					return i;
				}
			}

			// Returns -1 for a transform that is not a direct child, which would report a rating
			// of 0.
			return -1;
		}
	}
}
