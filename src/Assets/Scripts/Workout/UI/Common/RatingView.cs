/*
 * Draws a row of five star images that display a rating by switching each star between a base
 * sprite and a filled sprite with matching colors. The stars are this view's children, created
 * once in Initialize and later found by child index through GetIcon. The icon size, spacing and
 * color setters update the existing stars in place. Size and spacing changes schedule a layout
 * pass that places the stars left to right.
 */
using System;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class RatingView : UIRect
    {
        private const string BaseIconPath = "Images/Workouts/Icons/icon-star-base";
        private const string FillIconPath = "Images/Workouts/Icons/icon-star-filled";
        /// <summary>
        /// This is also the number of child stars created, and GetIcon and every loop depend on it.
        /// </summary>
        protected const int MaxRating = 5;
        private const int DefaultIconSize = 16;
        private const int DefaultSpacing = 0;

        private Color baseColor = Colors.Workouts.Light;
        private Color fillColor = Colors.Workouts.Jonquil;
        private Vector2 iconSize = new Vector2(DefaultIconSize, DefaultIconSize);
        private Sprite baseSprite;
        private Sprite fillSprite;
        /// <summary>
        /// Starts at 0, the same as DefaultSpacing.
        /// </summary>
        private int spacing;

        public Vector2 IconSize
        {
            get { return iconSize; }
            set
            {
                iconSize = value;
                UpdateIconSize();
            }
        }

        public int Spacing
        {
            get { return spacing; }
            set
            {
                spacing = value;
                NeedsLayoutChildren = true;
            }
        }

        public Color BaseColor
        {
            get => baseColor;
            set
            {
                baseColor = value;
                SetColors();
            }
        }

        public Color FillColor
        {
            get => fillColor;
            set
            {
                fillColor = value;
                SetColors();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            baseSprite = Resources.Load<Sprite>(BaseIconPath);
            fillSprite = Resources.Load<Sprite>(FillIconPath);

            for (var i = 0; i < MaxRating; i++)
            {
                var icon = Create<UIImage>(transform);
                icon.Sprite = baseSprite;
                icon.Color = baseColor;
                icon.Size = IconSize;
            }
        }

        public void SetRating(int rating)
        {
            // Only the upper bound is checked; a rating of zero or below leaves every star empty.
            if (rating > MaxRating)
                throw new ArgumentOutOfRangeException("rating");

            for (var i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);
                // Stars whose index is below the rating are filled; for example, rating 3 fills
                // indexes 0, 1 and 2.
                icon.Sprite = i < rating ? fillSprite : baseSprite;
                icon.Color = i < rating ? fillColor : baseColor;
            }
        }

        public void TrimSize()
        {
            Height = IconSize.y;
            // For example, 16-unit icons with spacing 4 give a width of 16*5 + 4*4 = 96.
            Width = IconSize.x * MaxRating + Spacing * (MaxRating - 1);
        }

        private void UpdateIconSize()
        {
            for (var i = 0; i < MaxRating; i++)
            {
                GetIcon(i).Size = IconSize;
            }
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            var x = 0f;
            for (var i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);
                icon.Left = x;
                x = icon.Right + Spacing;
            }
        }

        /// <summary>
        /// Each star's current sprite decides which color it takes, so changing a color keeps the
        /// displayed rating.
        /// </summary>
        private void SetColors()
        {
            for (var i = 0; i < MaxRating; i++)
            {
                var icon = GetIcon(i);

                if (icon.Sprite == baseSprite)
                {
                    icon.Color = BaseColor;
                }
                else
                {
                    icon.Color = FillColor;
                }
            }
        }

        protected UIImage GetIcon(int index)
        {
            // Expects the stars to be the first children, in creation order.
            return transform.GetChild(index).GetComponent<UIImage>();
        }
    }
}
