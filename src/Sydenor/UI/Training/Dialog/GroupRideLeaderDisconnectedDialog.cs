/*
 * Fixed-size, buttonless notice shown when a group ride's leader disconnects. It stacks a
 * group-ride icon, a small gray title and a large white message, all centred horizontally.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    public class GroupRideLeaderDisconnectedDialog : BaseDialog
    {
        /// <summary>
        /// Resources path loaded with Resources.Load, so the sprite must sit under a Resources
        /// folder at this path.
        /// </summary>
        private const string GroupRideIcon = "Images/Icons/icon-groupride";

        private UIImage icon;
        private UILabel titleLabel;
        private UILabel descriptionLabel;

        protected override void Initialize()
        {
            base.Initialize();

            icon = Create<UIImage>(transform);
            icon.Sprite = Resources.Load<Sprite>(GroupRideIcon);
            icon.Size = new Vector2(46, 46);
            // White keeps the sprite's own colours on the dark dialog.
            icon.Color = Colors.White;

            titleLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            titleLabel.Text = I18n.Training.Get("groupRideLeaderDisconnectedDialogTitle");
            titleLabel.Color = Colors.LightGray;
            titleLabel.Alignment = TextAnchor.MiddleCenter;
            titleLabel.Size = new Vector2(Width, 20);

            descriptionLabel = LabelFactory.Create(transform, 36, Fonts.WorkSansBold);
            descriptionLabel.Text = I18n.Training.Get("groupRideLeaderDisconnectedText");
            descriptionLabel.Color = Colors.White;
            descriptionLabel.Alignment = TextAnchor.MiddleCenter;
            // Uses a fixed 239-pixel width instead of the dialog width, so the 36-point message
            // must fit within that 239×80 box.
            descriptionLabel.Size = new Vector2(239, 80);
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            // No action button is created; the notice offers nothing to click.
            return null;
        }

        protected override Vector2 GetDialogSize()
        {
            // Fixed 368×213 size; the vertical offsets used in LayoutChildren are chosen to fit
            // this height.
            return new Vector2(368, 213);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Vertical stack from the top: icon 23 to 69, title 91 to 111 and description 111 to
            // 191. This leaves 22 pixels below the message in the 213-pixel-high dialog.
            icon.Layout(0.5f, 0, 0.5f, 0, 0, 23, 0, 0);
            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 91, 0, 0);
            descriptionLabel.Layout(0.5f, 0, 0.5f, 0, 0, 111, 0, 0);
        }
    }
}
