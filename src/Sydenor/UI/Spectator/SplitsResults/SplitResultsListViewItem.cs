/*
 * Draws one row of the split results list. Initialize builds a left-aligned horizontal layout of
 * rank, avatar, flag holder, name, team and time, plus a highlight frame outside that layout.
 * SetResult fills these controls for one result and is called again whenever the row is reused.
 * LayoutChildren sizes the layout and frame to the row, then centres the flag one frame later.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using PeldaRia.Utils.Formatters;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Spectator.SplitsResults
{
    public partial class SplitResultsListViewItem : UIListViewItem
    {
        public void SetResult(int rank, Color riderColor, string avatarUrl, string userName, string countryCode, string teamName, double splitTime, double splitLeaderTime, bool followedRider)
        {
            countryFlagImage.CountryCode = countryCode;
            // The flag is hidden when the country code yields no texture.
            countryFlagImage.Active = countryFlagImage.Texture != null;

            teamLabel.Text = teamName;

            // Shading alternates by rank: rank 2 gets the light background and rank 3 the dark
            // one.
            BackgroundColor = rank % 2 == 0 ? lightBackground : darkBackground;

            rankLabel.Text = $"{rank}.";
            avatarView.Url = avatarUrl;
            avatarView.BackgroundColor = riderColor;
            nameLabel.Text = userName;            

            // Only the followed rider's row shows the frame, tinted with that rider's colour.
            frame.Active = followedRider;

            if (followedRider)
            {
                frame.Color = riderColor;
            }

            // The leader, or any rider with an equal time, shows the absolute time. Every other
            // rider shows "+" and the difference, e.g. 125.4 s against 120.0 s formats 5.4 s.
            if (splitTime == splitLeaderTime)
            {
                timeGapLabel.Text = TimeFormatter.Format(splitTime, TimeFormat.Style5);                
            }
            else
            {
                timeGapLabel.Text = "+" + TimeFormatter.Format(splitTime - splitLeaderTime, TimeFormat.Style13);
            }
        }
    }
    #region GUI
    public partial class SplitResultsListViewItem
    {
        private static readonly Color lightBackground = Colors.Black25;
        private static readonly Color darkBackground = Colors.Black50;

        /// <summary>
        /// Loaded with Resources.Load, so the path is relative to a Resources folder.
        /// </summary>
        private const string HighlightSprite = "Images/Backgrounds/frame";
        public const int ViewHeight = 45;
        /// <summary>
        /// Width kept free at the right of the row: a 600-wide row gives a 525-wide layout.
        /// </summary>
        private const int MarginRight = 75;

        UIRect layoutRect;

        UILabel rankLabel;
        AvatarView avatarView;
        UIRect countryHolder;
        CountryFlagImage countryFlagImage;
        UILabel teamLabel;
        UILabel nameLabel;
        UILabel timeGapLabel;
        
        UIImage frame;

        protected override void Initialize()
        {
            base.Initialize();

            layoutRect = UIRect.Create<UIRect>(transform, nameof(layoutRect));
            // Forced expansion is off, so each child's LayoutElement alone decides its size.
            var hl = layoutRect.AddComponent<HorizontalLayoutGroup>();
            hl.childForceExpandHeight = false;
            hl.childForceExpandWidth = false;
            hl.childAlignment = TextAnchor.MiddleLeft;
            hl.spacing = 10f;
            
            // Parented to the row rather than the layout, so the group does not place it and it
            // can span the whole row. As a later sibling it draws over the layout.
            frame = UIRect.Create<UIImage>(transform, nameof(frame));
            frame.Sprite = Resources.Load<Sprite>(HighlightSprite);
            frame.Active = false;
            frame.ImageType = Image.Type.Sliced;

            rankLabel = LabelFactory.Create(layoutRect.transform, 19, Fonts.DriveMonoExtraBold);
            rankLabel.name = nameof(rankLabel);
            rankLabel.Color = Colors.White;
            rankLabel.Alignment = TextAnchor.MiddleCenter;
            var rankLe = rankLabel.AddComponent<LayoutElement>();
            // Fixed rank width keeps the columns aligned across rows.
            rankLe.preferredWidth = 45f;
            rankLe.minWidth = 45f;
            rankLe.preferredHeight = 45f;

            avatarView = UIRect.Create<AvatarView>(layoutRect.transform);
            avatarView.BorderWidth = 2f;
            avatarView.Size = new Vector2(34, 34);
            var avatarviewLe = avatarView.AddComponent<LayoutElement>();
            avatarviewLe.preferredWidth = avatarView.Width;
            avatarviewLe.minWidth = avatarView.Width;
            avatarviewLe.preferredHeight = avatarView.Height;

            // The flag sits inside a 39-wide holder so the layout sizes the holder while the flag
            // keeps 33 by 22.
            countryHolder = UIRect.Create<UIRect>(layoutRect.transform, nameof(countryHolder));
            var countryhLe = countryHolder.AddComponent<LayoutElement>();
            countryhLe.preferredWidth = 39;
            countryhLe.minWidth = 39;
            countryhLe.preferredHeight = 45;
            countryFlagImage = UIRect.Create<CountryFlagImage>(countryHolder.transform, nameof(countryFlagImage));
            countryFlagImage.Size = new Vector2(33, 22);

            nameLabel = LabelFactory.Create(layoutRect.transform, 16, FontTypeFace.Proportional);
            nameLabel.name = nameof(nameLabel);
            nameLabel.Color = Colors.White;
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            var nameLe = nameLabel.AddComponent<LayoutElement>();
            // The name column is fixed at 200, and the team label takes the remaining flexible
            // width.
            nameLe.flexibleWidth = 0f;
            nameLe.preferredWidth = 200;
            nameLe.minWidth = 200;

            teamLabel = LabelFactory.Create(layoutRect.transform, 16, FontTypeFace.Proportional);
            teamLabel.name = nameof(teamLabel);
            teamLabel.Color = Colors.White;
            teamLabel.Alignment = TextAnchor.MiddleCenter;
            teamLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            // Best fit shrinks long team names from 16 down to 12 instead of growing the row.
            teamLabel.ResizeTextForBestFit = true;
            teamLabel.ResizeTextMaxSize = 16;
            teamLabel.ResizeTextMinSize = 12;
            var teamLayoutElement = teamLabel.AddComponent<LayoutElement>();
            teamLayoutElement.flexibleWidth = 1;
            teamLayoutElement.preferredHeight = 30;

            timeGapLabel = LabelFactory.Create(layoutRect.transform, 16, Fonts.DriveMonoExtraBold);
            timeGapLabel.name = nameof(timeGapLabel);
            timeGapLabel.Color = Colors.White;
            timeGapLabel.Alignment = TextAnchor.MiddleRight;
            var gapLe = timeGapLabel.AddComponent<LayoutElement>();

            // The time column is fixed so gaps line up on the right.
            gapLe.preferredWidth = 170f;
            gapLe.minWidth = 170f;
            gapLe.preferredHeight = 30f;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The layout leaves MarginRight free, while the frame covers the full row.
            layoutRect.Size = new Vector2(Size.x - MarginRight, Size.y);
            frame.Size = Size;

            // A coroutine is started on every layout pass.
            StartCoroutine(LayoutInNextFrame());
        }

        IEnumerator LayoutInNextFrame()
        {
            // Waits one frame so the layout group has sized the holder before the flag is placed
            // in it.
            yield return null;

            countryFlagImage.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }
    }
    #endregion
}
