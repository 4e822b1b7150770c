/*
 * Shows one user as a clickable tile, with the avatar above a centered name label. SetUserData
 * fills the tile and stores the id. Both Clicked and RemoveButtonClicked report that id rather
 * than the view. ManageMode turns off the tile's own click and pointer and shows the avatar's
 * remove button, so in that mode only removal can be triggered. Layout sizes the avatar from
 * whatever height the name label leaves.
 */
using System;
using Sydenor.Backend.User;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.User
{
    public class UserView : UIButton
    {
        const float Inset = 5f;

        public Action<int> Clicked;
        public Action<int> RemoveButtonClicked;

        string avatarUrl;

        /// <summary>
        /// Set only by SetUserData; until then it is 0.
        /// </summary>
        public int UserId { get; private set; }

        public AvatarWithControls Avatar { get; private set; }

        UILabel nameLabel;

        MouseOverPointer mouseOverPointer;

        public bool ManageMode
        {
            get { return Avatar.ShowRemoveButton; }
            set
            {
                // Turning off the button and the hover pointer stops tile clicks while the remove
                // button is shown.
                ButtonComponent.enabled = !value;
                mouseOverPointer.enabled = !value;
                Avatar.ShowRemoveButton = value;
            }
        }

        public void SetUserData(UserData data)
        {
            UserId = data.Id;

            SetAvatar(data.AvatarUrl);
            SetName(data.Username);
            SetCareer(data.Career);

            // Shrinks the label to fit the new text.
            nameLabel.TrimSize();

            // The jersey color string is parsed as hex to tint the avatar border.
            SetBorderColor(ColorUtils.FromHex(data.JerseyColor));
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Clear;

            ButtonComponent.onClick.AddListener(() =>
    {
        Clicked?.Invoke(UserId);
    });

            mouseOverPointer = gameObject.AddComponent<MouseOverPointer>();

            // Named "Avatar", the child name the navigation container looks up when restoring
            // remove buttons.
            Avatar = Create<AvatarWithControls>(transform, "Avatar");

            Avatar.RemoveButtonClicked = () =>
           {
               // UserId is read at click time, so a later SetUserData changes the reported id
               // without re-wiring.
               RemoveButtonClicked?.Invoke(UserId);
           };

            Avatar.BorderWidth = 4f;

            nameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.White;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            nameLabel.Alignment = TextAnchor.UpperCenter;
            nameLabel.Left = Inset;
        }

        protected override void Start()
        {
            base.Start();

            // Replaces the name the avatar gave its remove button with one derived from this
            // tile's name.
            Avatar.RemoveButton.name = name + "_removeButton";
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            nameLabel.Width = Width - 2 * Inset;
            nameLabel.Height = nameLabel.TextComponent.preferredHeight;
            nameLabel.Top = Height - nameLabel.Height;

            // With height 120 and a 20 label, the label sits at top 100 and the diameter is 120 -
            // 20 - 15 = 85.
            Avatar.Diameter = Height - nameLabel.Height - 3 * Inset;
            Avatar.Layout(0.5f, 0f, 0.5f, 0f, 0f, 0f, 0f, 0f);
        }

        private void SetAvatar(string url)
        {
            Avatar.Url = url;
        }

        private void SetBorderColor(Color color)
        {
            Avatar.BaseBorderColor = color;
        }

        void SetName(string name)
        {
            // A null username is shown as empty text.
            nameLabel.Text = name ?? string.Empty;
            // Flags a relayout because the label height, and so the avatar diameter, depends on
            // the text.
            NeedsLayoutChildren = true;
        }

        void SetCareer(UserCareerData data)
        {
            Avatar.CareerLogoUrl = data.LogoVerticalUrl;
            // Career level display is turned on whenever career data is set.
            Avatar.ShowCareerLevel = true;
        }
    }
}
