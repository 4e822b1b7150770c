/*
 * Draws a fixed-height card for one participant: avatar, country flag, name, career level or team,
 * and a decorative checker image on a darker lower bar. Initialize builds the parts once,
 * LayoutChildren pins the height and places them, and SetUserData fills them from an
 * EventRiderData, picking the texts by whether the event is external.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event.StartList
{
    public class StartListUserDetailView : UIView
    {
        private const string careerLogosPath = "Images/checker_bw";
        /// <summary>
        /// LayoutChildren forces this height, and the start list screen creates the view at the
        /// same 116.
        /// </summary>
        public const int FixedHeight = 116;
        private UIView barView;
        private AvatarView avatarView;
        private UIImage checkerDecorImage;
        private CountryFlagImage flagImage;
        private UILabel userNameLabel;
        private UILabel careerLevelLabel;
        private UILabel subTitleLabel;

        protected override void Initialize()
        {
            base.Initialize();
            barView = UIRect.Create<UIView>(transform, "barView");
            barView.BackgroundColor = Colors.DarkGray;
            // Masking the bar clips the rotated checker image to the bar's area.
            barView.MaskChildren = true;
            avatarView = UIRect.Create<AvatarView>(transform);
            avatarView.Size = new Vector2(100, 100);
            checkerDecorImage = UIRect.Create<UIImage>(barView.transform, "checkerDecorImage");
            checkerDecorImage.Sprite = Resources.Load<Sprite>(careerLogosPath);
            checkerDecorImage.Size = new Vector2(146, 127);
            // Rotated 57 degrees and drawn at 40 percent opacity as decoration.
            checkerDecorImage.transform.Rotate(new Vector3(0, 0, 57));
            checkerDecorImage.ImageComponent.color = new Color(1, 1, 1, 0.4f);
            flagImage = UIRect.Create<CountryFlagImage>(transform, "flagImage");
            flagImage.Size = new Vector2(33, 22);

            userNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            userNameLabel.name = "userNameLabel";
            userNameLabel.Color = Colors.White;
            userNameLabel.Alignment = TextAnchor.UpperLeft;
            userNameLabel.FontStyle = FontStyle.Bold;
            userNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            userNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

            careerLevelLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            careerLevelLabel.name = "subTitleLabel";
            careerLevelLabel.Color = Colors.White;
            careerLevelLabel.Alignment = TextAnchor.UpperLeft;
            careerLevelLabel.FontStyle = FontStyle.Bold;
            careerLevelLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            careerLevelLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

            subTitleLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            subTitleLabel.name = "subTitleLabel";
            subTitleLabel.Color = Colors.Gray;
            subTitleLabel.Alignment = TextAnchor.UpperLeft;
            subTitleLabel.FontStyle = FontStyle.Italic;
        }

        protected override void LayoutChildren()
        {
            // force fixed size
            Height = FixedHeight;
            // With Height forced to 116, the half is 58: the bar fills the lower 58 units, and the
            // checker and flag are placed from that midline.
            var halfSize = new Vector2(Width * 0.5f, Height * 0.5f);
            base.LayoutChildren();
            barView.Width = Width;
            barView.Height = halfSize.y;
            barView.Top = halfSize.y;
            checkerDecorImage.Position = new Vector2(Width - 131, halfSize.y);
            avatarView.Right = 300;
            avatarView.Bottom = 100;
            avatarView.Left = 10;
            avatarView.Top = 10;
            // Subtracting half the flag height places it at 58 minus 11, giving 47 for the 33 by
            // 22 flag.
            flagImage.Position = new Vector2(Width - 78, halfSize.y - (flagImage.Size.y * 0.5f));

            // The three text rows share x 120, at y 34, 61 and 86.
            var firstRowX = 120;
            userNameLabel.Width = 240;
            careerLevelLabel.Width = 240;
            subTitleLabel.Width = userNameLabel.Width;
            userNameLabel.Position = new Vector2(firstRowX, 34);
            careerLevelLabel.Position = new Vector2(firstRowX, 61);
            subTitleLabel.Position = new Vector2(firstRowX, 86);
        }

        public void SetUserData(Backend.Event.EventRiderData data, bool isExternal)
        {
            // External events show first and last name and the team; other events show the user
            // name and the career level name.
            userNameLabel.Text = isExternal ? $"{data.FirstName} {data.LastName}" : data.Name;
            careerLevelLabel.Text = isExternal ? data.TeamName : data.CarrerLevelName;
            // The subtitle is cleared on every call.
            subTitleLabel.Text = string.Empty;
            flagImage.CountryCode = data.CountryCode;
            // The avatar border uses the jersey color, parsed from hex in the same way as the
            // model colors.
            avatarView.BorderColor = Utils.ColorUtils.FromHex(data.JerseyColor);
            avatarView.Url = data.AvatarUrl;
        }
    }
}
