/*
 * Row of five star images created as the first children. SetRating tints the first stars, up to
 * the rating, yellow and the rest white, and TrimSize sizes the row to fit the stars plus the gaps
 * between them.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Rating {
	public class RatingView : UIRect {

		public const int MaxRating = 5;

		private const int space = 4;

		private static readonly Color SetColor = Colors.Yellow;
		private static readonly Color UnsetColor = Colors.White;

		protected virtual string StarPath { get { return "Images/Icons/icon-star"; } }

		protected virtual int Space { get; } = space;

		protected override void Initialize() {
			base.Initialize();

			for(int i = 0; i < MaxRating; i++) {
				UIImageView star = Create<UIImageView>(this.transform);

				star.name = "starImage";
				star.Image.Sprite = Resources.Load<Sprite>(StarPath);
				star.Image.Size = star.Image.NativeSize / 2;
				star.Size = star.Image.NativeSize / 2;
			}

			TrimSize();
		}

		protected override void LayoutChildren() {
			base.LayoutChildren();

			float width = GetStarImage(0).Width;

			float totalStarWidth = MaxRating * width;

			// Spreads the spare width over the four gaps; after TrimSize with Space 30 the width
			// is 5w+120, which gives a step of 30.
			float step = (Width - totalStarWidth) / (space);

			for(int i = 0; i < MaxRating; i++) {
				UIImageView star = GetStarImage(i);

				star.Left = i * (width + step);
				star.CenterY = 0.5f * Height;
			}
		}

		public void TrimSize() {
			UIImageView star = GetStarImage(0);
			this.Height = star.Height;
			this.Width = MaxRating * star.Width + (Space * (MaxRating - 1));
		}
	
		public void SetRating(int rating) {
			for(int i = 0; i < MaxRating; i++) {
				// For example, rating 3 colours stars 0 to 2 yellow; 0 clears every star and 5 or
				// more fills them all.
				GetStarImage(i).Color = (i < rating) ? SetColor : UnsetColor;
			}
		}

		protected UIImageView GetStarImage(int index) {
			return transform.GetChild(index).GetComponent<UIImageView>();
		}
	}
}
