/*
 * Builds one route card as a clickable, rounded and clipped box. It holds a background image, a
 * profile image over its upper half, two overlay images, a flag and name, four icon-and-text stat
 * labels, a rating and video-quality and AR badges. Initialize creates every child once, and the
 * Set methods only swap content. Setters that change label text or the video badge flag the card
 * for relayout, so LayoutChildren can re-trim and reposition everything from Width, Height and the
 * virtual Inset, VerticalSpace and FontSize. RouteViewsListViewItem packs several cards into one
 * horizontal list row.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Rating;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.ChangeRoute.Routes
{
    /// <summary>
    /// Base card shared by desktop and mobile; subclasses only change the spacing and font values
    /// at the bottom, so all layout rules live here.
    /// </summary>
    public class RouteViewBase : UIButton
    {
        private const string PlaceholderPath = "Images/RoutePlaceholder";
        private const string IconsPathFormat = "Images/Icons/{0}";

        protected UILabel       nameLabel;
        protected UIImage       overlayTop;
        protected UIImage       overlayBottom;
        protected UIImageLabel  lengthLabel;
        protected UIImageLabel  averageSlopeLabel;
        protected UIImageLabel  maxSlopeLabel;
        protected UIImageLabel  climbLabel;
        protected CountryFlagImage flagImage;
        protected UIImage       arImage; 

        /// <summary>
        /// These two views take their picture from a Url through SetBackground and SetProfile,
        /// while the rest of the children get content from plain text or sprites.
        /// </summary>
        protected UICachedRawImageView  backgroundImageView;
        protected UICachedRawImageView  profileImageView;
        protected UIImage       videoQualityImage;
        protected RatingView    ratingView;     

        protected override void Initialize()
        {
            base.Initialize();
            AddComponent<MouseOverPointer>();
            BackgroundColor = Colors.Black;
            // Masking plus the 16-unit corner radius clips the full-size background and overlays
            // to the rounded card shape.
            MaskChildren = true;
            SetCornerRadius(16);

            backgroundImageView = Create<UICachedRawImageView>(transform, "backgroundImageView");
            // The placeholder shows until SetBackground supplies a Url, and SetBackground(null)
            // brings it back.
            backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
            
            overlayTop = Create<UIImage>(transform, "overlayTop");
            overlayTop.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "shadow-change-route-box"));
            
            overlayBottom = Create<UIImage>(transform, "overlayBottom");
            overlayBottom.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "shadow-bottom-change-route-box"));
            
            profileImageView = Create<UICachedRawImageView>(transform, "profileImageView");
            // A transparent background and an 80%-alpha yellow tint draw the profile image over
            // the screenshot without hiding it.
            profileImageView.BackgroundColor = new Color(0, 0, 0, 0);
            var profileImageViewColor = Colors.Yellow;
            profileImageViewColor.a = 0.8f;
            profileImageView.Color = profileImageViewColor;
            profileImageView.Tinted = true;

            // The factory size of 16 is replaced by FontSize right after, so the mobile card ends
            // up at 14.
            nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.FontSize = FontSize;

            lengthLabel = ImageLabelFactory.Create(transform, fontSize: 16, typeFace: FontTypeFace.Proportional);
            lengthLabel.name = nameof(lengthLabel);
            lengthLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-dist"));
            // Every stat icon is shown at half its native size.
            lengthLabel.Image.Size = lengthLabel.Image.NativeSize / 2;
            lengthLabel.Label.Color = Colors.White;
            lengthLabel.Space = 5;
            lengthLabel.Label.FontSize = FontSize;

            climbLabel = ImageLabelFactory.Create(transform, fontSize: 16, typeFace: FontTypeFace.Proportional);
            climbLabel.name = nameof(climbLabel);
            climbLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-asc"));
            climbLabel.Image.Size = climbLabel.Image.NativeSize / 2;
            // The climb icon takes the length icon's width, with aspect preservation off so it
            // stretches to that width. Both labels sit at Left = Inset with Space 5, so their
            // texts start at the same x.
            climbLabel.Image.Width = lengthLabel.Image.Width;
            climbLabel.Image.PreserveAspect = false;
            climbLabel.Label.Color = Colors.White;
            climbLabel.Space = 5;
            climbLabel.Label.FontSize = FontSize;

            averageSlopeLabel = ImageLabelFactory.Create(transform, fontSize: 16, typeFace: FontTypeFace.Proportional);
            averageSlopeLabel.name = nameof(averageSlopeLabel);
            averageSlopeLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-slope-avg"));
            averageSlopeLabel.Image.Size = averageSlopeLabel.Image.NativeSize / 2;
            averageSlopeLabel.Label.Color = Colors.White;
            averageSlopeLabel.Space = 7;
            averageSlopeLabel.Label.FontSize = FontSize;

            maxSlopeLabel = ImageLabelFactory.Create(transform, fontSize: 16, typeFace: FontTypeFace.Proportional);
            maxSlopeLabel.name = nameof(maxSlopeLabel);
            maxSlopeLabel.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-slope-max"));
            maxSlopeLabel.Image.Size = maxSlopeLabel.Image.NativeSize / 2;
            maxSlopeLabel.Label.Color = Colors.White;
            maxSlopeLabel.Space = 5;
            maxSlopeLabel.Label.FontSize = FontSize;

            flagImage = Create<CountryFlagImage>(transform, "flagImage");
            flagImage.Size = new Vector2(24, 16);

            videoQualityImage = Create<UIImage>(transform, "videoQualityImage");
            // The badge starts hidden; LayoutChildren positions it only while it is visible.
            videoQualityImage.Hidden = true;


            // The AR badge is visible until SetARFlag(false) hides it.
            arImage = Create<UIImage>(transform, "arImage");
                    arImage.Sprite = Resources.Load<Sprite>(string.Format(IconsPathFormat, "icon-ar-mini"));
                    arImage.Size = arImage.NativeSize / 2; 


            // The rating sits at the top-left corner, and LayoutChildren anchors the badge row and
            // the stat rows to it.
            ratingView = Create<RatingView>(transform, null);
        }

        public void SetVideoQuality(int quality)
        {
            RouteVideoQualityHelper.SetVideoQualityIcon(quality, videoQualityImage);
            // Changing the badge changes the right-to-left placement of the AR badge, so the card
            // must be laid out again.
            NeedsLayoutChildren = true;
        }
        
        public void SetName(string routeName)
        {
            nameLabel.Text = routeName;
            // The name is trimmed to the text in LayoutChildren, so new text needs a relayout; the
            // same holds for the four stat setters below.
            NeedsLayoutChildren = true;
        }

        public void SetLength(double routeLength, UnitSystem unitSystem)
        {
            // The unit system picks the distance formatting; the list view passes its UnitSystem
            // on every fill.
            lengthLabel.Text = routeLength.FormatDistance(unitSystem);
            NeedsLayoutChildren = true;
        }

        public void SetAverageSlope(double averageSlope)
        {
            averageSlopeLabel.Text = averageSlope.FormatSlope();
            NeedsLayoutChildren = true;
        }

        public void SetMaxSlope(double maxSlope)
        {
            maxSlopeLabel.Text = maxSlope.FormatSlope();
            NeedsLayoutChildren = true;
        }

        public void SetClimb(double climb, UnitSystem unitSystem)
        {
            climbLabel.Text = climb.FormatClimb(unitSystem);
            NeedsLayoutChildren = true;
        }

        public void SetFlag(string countryCode)
        {
            // No relayout is needed because the flag keeps the fixed 24×16 size set in Initialize.
            flagImage.CountryCode = countryCode;
        }

        // @url == null - set placeholder
        public void SetBackground(string backgroundUrl)
        {
            if (backgroundUrl != null)
            {
                backgroundImageView.Url = backgroundUrl;
            }
            else
            {
                // Cards are recycled, so a card may still hold an earlier route's Url; that Url is
                // cleared before the placeholder is restored.
                backgroundImageView.Url = null;
                backgroundImageView.Texture = Resources.Load<Texture2D>(PlaceholderPath);
            }
        }

        public void SetProfile(string profileUrl)
        {
            profileImageView.Url = profileUrl;
        }

        public void SetRating(int rating)
        {
            ratingView.SetRating(rating);
        }
        
        public void SetARFlag(bool isAr)
        {
            // Showing or hiding only changes visibility; the badge's position is set on the next
            // layout pass.
            arImage.Hidden = !isAr;
        }
        

        /// <summary>
        /// Positions are computed from the card's current size on each pass, so a resized card
        /// needs no other handling.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            backgroundImageView.Width = Width;
            backgroundImageView.Height = Height;

            profileImageView.Width = Width;
            // The profile image spans the full width and half the height.
            profileImageView.Height = Height / 2;
            profileImageView.Layout(0, 1, 0, 1, 0, 0, 0, 0);

            overlayTop.Width = Width;
            // Overlay heights are half the sprite texture height, matching the half-native-size
            // icons.
            overlayTop.Height = overlayTop.Sprite.texture.height / 2;
    
            overlayBottom.Width = Width;
            overlayBottom.Height = overlayBottom.Sprite.texture.height / 2;
            overlayBottom.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, 0);
            
            ratingView.Position = new Vector2(Inset, Inset);

            // Badges are placed right to left, starting at the card's right edge and vertically
            // centred on the rating.
            float x = Width;
            float y = ratingView.CenterY;

            if (!videoQualityImage.Hidden)
            {
                videoQualityImage.Right = x - Inset;
                videoQualityImage.CenterY = y;
                // x moves to the video badge's left edge, so the AR badge lands Inset to its left.
                // For example, Width 284, Inset 16 and a 30-wide video badge give video Right 268
                // and Left 238, then AR Right 222. Without a video badge, AR sits at Right 268.
                x = videoQualityImage.Left;
            }
            
            if (!arImage.Hidden)
            {
                arImage.Right = x - Inset;
                arImage.CenterY = y;
            }


            // Stat rows start one VerticalSpace below the rating: length and max slope on the
            // first row, climb and average slope one VerticalSpace lower.
            y = ratingView.Bottom + VerticalSpace;

            lengthLabel.TrimSize();
            lengthLabel.Left = Inset;
            lengthLabel.CenterY = y;

            climbLabel.TrimSize();
            climbLabel.Left = Inset;
            climbLabel.CenterY = y + VerticalSpace;

            maxSlopeLabel.TrimSize();
            averageSlopeLabel.TrimSize();

            // Both right-column labels share the left edge of the wider one. For example, widths
            // 50 and 60 on a 284 card with Inset 16 give Left = 284 − 60 − 16 = 208.
            var w = Mathf.Max(maxSlopeLabel.Width, averageSlopeLabel.Width);
            maxSlopeLabel.Left = Width - w - Inset;
            maxSlopeLabel.CenterY = lengthLabel.CenterY;
            averageSlopeLabel.Left = Width - w - Inset;
            averageSlopeLabel.CenterY = climbLabel.CenterY;

            flagImage.Layout(0, 1, 0, 1, Inset, 0, 0, Inset);

            // The name may use the width right of the flag minus two insets, so a long name is
            // trimmed before reaching the card's right edge.
            nameLabel.TrimSize(Width - flagImage.Right - 2 * Inset);
            nameLabel.Left = flagImage.Right + Inset;
            // The name's bottom sits 2 units below the flag's bottom.
            nameLabel.Bottom = flagImage.Bottom + 2;
        }

        /// <summary>
        /// Desktop defaults; RouteViewMobile overrides all three. Because these are initialized
        /// auto-properties, the overrides already hold their values when Initialize reads FontSize.
        /// </summary>
        protected virtual float Inset { get; } = 16;

        protected virtual float VerticalSpace { get; } = 29;

        protected virtual int FontSize { get; } = 16;
    }

    /// <summary>
    /// Uses the base spacing and font values unchanged.
    /// </summary>
    public class RouteViewDesktop : RouteViewBase
    {
    }

    public class RouteViewMobile : RouteViewBase
    {
        /// <summary>
        /// Tighter insets, a smaller font and closer stat rows for the smaller mobile card.
        /// </summary>
        protected override float Inset { get; } = 8;

        protected override int FontSize { get; } = 14;

        protected override float VerticalSpace { get; } = 24;
    }

    /// <summary>
    /// One list-view row holding a horizontal run of route cards; the list view grows or shrinks it
    /// to the current column count.
    /// </summary>
    public class RouteViewsListViewItem : UIListViewItem
    {

        public float Space { get; set; }

        public int Count => items.Count;

        public void Add(RouteViewBase item)
        {
            // Reparenting under the row makes the card move and recycle with it.
            item.Parent = transform;
            items.Add(item);
        }

        public void Remove(RouteViewBase item)
        {
            // This only drops the card from the list; the caller destroys its GameObject.
            items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }
        
        public void RemoveLast()
        {
            if (items.Count > 0)
            {
                RemoveAt(items.Count - 1);
            }
        }

        public RouteViewBase Get(int index)
        {
            return items[index];
        }
        
        public RouteViewBase GetLast()
        {
            // Returns null rather than throwing when the row is empty.
            return items.Count > 0 ? items[items.Count - 1] : null;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Every card in the row is laid out across the row's full rect with Space between
            // them.
            HorizontalLayout.LayoutGroup(items, new Rect(0, 0, Width, Height), Space);
        }

        private readonly System.Collections.Generic.List<RouteViewBase> items = new System.Collections.Generic.List<RouteViewBase>();
    }
}
