/*
 * Shows a ride's route as a card: an optional video picture and profile on top, then the star
 * rating, a video quality badge, a favourite button and rows for length, slopes and record. Set
 * fills every part at once and stores the favourite callback. A click flips the local favourite
 * state, recolours the icon and passes the new state to that callback. LayoutChildren stacks the
 * rows below the pictures when ShowPictures is true, or from 15 down when it is false. A waiting
 * indicator shows from Initialize until the caller hides it.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// The route of the ride: its picture and profile, rating, length, slopes, record, best video quality, and a
    /// button to add it to (or remove it from) the favourites.
    /// </summary>
    public abstract class ActivityRouteViewBase : UIView
    {
        private const string FavouriteIconPath = "Images/Icons/icon-star";
        /// <summary>
        /// {0} receives "4k", "2k" or "hd" from GetQualityName.
        /// </summary>
        private const string QualityIconPathFormat = "Images/Icons/icon-{0}";
        private const float RowHeight = 24;

        private UICachedRawImageView videoImage;
        private UICachedRawImageView profileImage;
        private RatingView ratingView;
        private UIImage qualityImage;
        private UILabel lengthLabel;
        private UILabel slopeLabel;
        private UILabel recordLabel;
        private UIWaitingIndicatorView waitingIndicator;
        /// <summary>
        /// Local favourite state; a click flips it and every Set overwrites it.
        /// </summary>
        private bool favourite;
        private Action<bool> favouriteAction;

        public UIButton FavouriteButton { get; private set; }

        protected abstract Vector2 ViewSize { get; }

        /// <summary>
        /// The picture of the route shows (no room for it in the compact view).
        /// </summary>
        protected virtual bool ShowPictures => true;

        protected override void Initialize()
        {
            base.Initialize();

            Size = ViewSize;
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);
            MaskChildren = true;

            videoImage = UIRect.Create<UICachedRawImageView>(transform, "videoImage");
            // The video picture takes half the view height and the profile an eighth, e.g. at 491
            // high they are 245.5 and 61.375, so the rows start near 317.
            videoImage.Size = new Vector2(Width, Height / 2);
            // Hidden pictures are still created, so Set and LayoutChildren can use them without
            // null checks.
            videoImage.Active = ShowPictures;

            profileImage = UIRect.Create<UICachedRawImageView>(transform, "profileImage");
            profileImage.Size = new Vector2(Width, Height / 8);
            profileImage.Active = ShowPictures;

            ratingView = UIRect.Create<RatingView>(transform, "ratingView");

            qualityImage = UIRect.Create<UIImage>(transform, "qualityImage");
            qualityImage.Size = new Vector2(32, 20);

            lengthLabel = CreateValueLabel("lengthLabel");
            slopeLabel = CreateValueLabel("slopeLabel");
            recordLabel = CreateValueLabel("recordLabel");

            FavouriteButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(FavouriteIconPath), ButtonSize.Plain, ButtonStyle.Round);
            FavouriteButton.name = "FavouriteButton";
            // The state is toggled first, so the callback receives the new value; a null callback
            // is skipped.
            FavouriteButton.OnClick.AddListener(() =>
            {
                SetFavourite(!favourite);
                favouriteAction?.Invoke(favourite);
            });

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform);
            waitingIndicator.SetTarget(this);
            SetWaitingIndicator(true);
        }

        private UILabel CreateValueLabel(string name)
        {
            var label = LabelFactory.Create(transform, 16, Fonts.WorkSansBold);
            label.name = name;
            label.Color = Colors.White;
            label.Alignment = TextAnchor.MiddleLeft;
            label.Size = new Vector2(Width - 50, RowHeight);
            return label;
        }

        public void SetWaitingIndicator(bool show)
        {
            if (show)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        /// <param name="recordSeconds">Best time on the route.</param>
        /// <param name="maxQuality">Best video quality (vertical resolution), 0 without video.</param>
        public void Set(int rating, double length, double avgSlope, double maxSlope, double recordSeconds,
            bool isFavourite, int maxQuality, UnitSystem unitSystem, string videoScreen, string profile,
            Action<bool> favouriteAction)
        {
            // The URLs are set even when the pictures are hidden.
            videoImage.Url = videoScreen;
            profileImage.Url = profile;
            ratingView.SetRating(rating);

            // The badge shows only for a positive quality; otherwise it is hidden and its old
            // sprite is kept.
            qualityImage.Active = maxQuality > 0;
            if (maxQuality > 0)
            {
                // For example 1080 loads "Images/Icons/icon-hd" from Resources.
                qualityImage.Sprite = Resources.Load<Sprite>(string.Format(QualityIconPathFormat, GetQualityName(maxQuality)));
            }

            lengthLabel.Text = Units.FormatDistance(length, unitSystem);
            slopeLabel.Text = $"{Units.FormatSlope(avgSlope)} / {Units.FormatSlope(maxSlope)}";
            // A record of zero or less shows "-" instead of a time.
            recordLabel.Text = recordSeconds > 0 ? TimeFormatter.Format(recordSeconds, TimeFormat.Style1) : "-";

            // The callback is stored before SetFavourite, which does not invoke it, so setting the
            // state from data reports no change.
            this.favouriteAction = favouriteAction;
            SetFavourite(isFavourite);
            NeedsLayoutChildren = true;
        }

        private static string GetQualityName(int quality)
        {
            // Vertical resolution of 2160 and up gives "4k", 1440 to 2159 gives "2k", and anything
            // lower, e.g. 1080, gives "hd".
            if (quality >= 2160)
            {
                return "4k";
            }

            return quality >= 1440 ? "2k" : "hd";
        }

        private void SetFavourite(bool value)
        {
            favourite = value;
            // Yellow marks a favourite; White50 marks the rest.
            FavouriteButton.Image.Color = favourite ? Colors.Yellow : Colors.White50;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Without pictures, the rows start 15 from the top.
            float top = 15;
            if (ShowPictures)
            {
                videoImage.Layout(0, 0, 0, 0, 0, 0, 0, 0);
                profileImage.Layout(0, 0, 0, 0, 0, videoImage.Height, 0, 0);
                top = videoImage.Height + profileImage.Height + 10;
            }

            ratingView.Layout(0, 0, 0, 0, 25, top, 0, 0);
            // The badge sits left of the favourite button: its right offset is the button's 25
            // margin plus the button width plus 10.
            qualityImage.Layout(1, 0, 1, 0, 0, top, 25 + FavouriteButton.Width + 10, 0);
            // The button is placed 5 above the rating line.
            FavouriteButton.Layout(1, 0, 1, 0, 0, top - 5, 25, 0);
            // The value rows follow 30 below the rating, RowHeight apart, e.g. in the compact card
            // at 45, 69 and 93.
            lengthLabel.Layout(0, 0, 0, 0, 25, top + 30, 0, 0);
            slopeLabel.Layout(0, 0, 0, 0, 25, top + 30 + RowHeight, 0, 0);
            recordLabel.Layout(0, 0, 0, 0, 25, top + 30 + 2 * RowHeight, 0, 0);
        }
    }
}
