/*
 * A clickable tile showing one remembered user. It has a 52 by 52 avatar near the top, a small
 * round remove button at the avatar's upper right and a username label along the bottom.
 * Initialize builds the children and Set fills them and wires the remove callback.
 */
using PeldaRia.UI;
using System;

using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using UnityEngine;


namespace Sydenor.UI.Login.User
{
    public class UserListViewItem : UIButton
    {
        /// <summary>
        /// The tile is 68 wide by 80 high, and Initialize applies this size.
        /// </summary>
        public const float DefaultWidth = 68f;
        public const float DefaultHeight = 80f;

        private AvatarView avatar;
        private UILabel userNameLabel;

        public UIButton RemoveButton { get; set; }
        public int UserId { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Clear;

            avatar = UIRect.Create<AvatarView>(transform);
            avatar.MouseOver = true;
            avatar.BorderWidth = 2;
            avatar.Size = new Vector2(52, 52);

            RemoveButton = ButtonFactory.CreateWhite(transform, null, Resources.Load<Sprite>("Images/Icons/close-mini"), ButtonSize.Small, ButtonStyle.Round);
            RemoveButton.Image.Size = new Vector2(9, 9);
            RemoveButton.Image.Color = Colors.Black;

            // The label shrinks to fit long names, from 12 down to 10, since the maximum is copied
            // from the font size of 12.
            userNameLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            userNameLabel.Alignment = TextAnchor.LowerCenter;
            userNameLabel.ResizeTextForBestFit = true;
            userNameLabel.ResizeTextMinSize = 10;
            userNameLabel.ResizeTextMaxSize = userNameLabel.FontSize;
            userNameLabel.Height = 20;

            Size = new Vector2(DefaultWidth, DefaultHeight);
            SetCornerRadius(4);
        }

        /// <summary>
        /// Listeners accumulate: each call adds one more remove listener. The callback receives
        /// UserId, which is read when the button is clicked.
        /// </summary>
        public void Set(int userId, string userName, string avatarUrl, Color avatarBackgroundColor, Action<int> removeButtonClickedAction)
        {
            UserId = userId;
            userNameLabel.Text = userName;
            avatar.Url = avatarUrl;
            avatar.BorderColor = avatarBackgroundColor;

            avatar.BackgroundColor = avatarBackgroundColor;

            RemoveButton.OnClick.AddListener(() =>
            {
                removeButtonClickedAction.Invoke(UserId);
            });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            avatar.Layout(0.5f, 0f, 0.5f, 0f, 0, 6, 0, 0);
            RemoveButton.Top = 0;
            // The remove button's right edge sits 6 units past the avatar's right edge, at the top
            // of the tile.
            RemoveButton.Right = avatar.Right + 6;

            userNameLabel.Width = Width;
            userNameLabel.Layout(0.5f, 1, 0.5f, 1f);
        }
    }
}
