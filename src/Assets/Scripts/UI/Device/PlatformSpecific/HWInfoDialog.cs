/*
 * A full-screen, half-black overlay holding a rounded yellow container and a round close button. A
 * view assigned through InfoView is moved into the container. On each layout pass it is inset by
 * the margin, its font is set and it is made visible. The close button only hides the overlay, so
 * the same dialog and its content can be shown again by reactivating it.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Device.PlatformSpecific
{
    public class HWInfoDialog : UIView
    {
        /// <summary>
        /// Shared inset: it keeps the info view this far from each container edge, and it is also
        /// an offset argument when the close button is laid out.
        /// </summary>
        public const int margin = 30;
        
        private HWInfoView infoDialog;
        private UIView infoDialogContainer;

        /// <summary>
        /// The setter needs Initialize to have run, because it reparents under infoDialogContainer.
        /// The value must not be null, because its transform is read.
        /// </summary>
        public HWInfoView InfoView
        {
            get => infoDialog;
            set
            {
                infoDialog = value;
                infoDialog.transform.SetParent(infoDialogContainer.transform);
                NeedsLayoutChildren = true;   
            }
        }

        public UIButton CloseButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black50;

            infoDialogContainer = Create<UIView>(transform, nameof(infoDialogContainer));
            infoDialogContainer.SetCornerRadius(16);
            infoDialogContainer.BackgroundColor = Colors.Yellow;

            CloseButton = ButtonFactory.Create(infoDialogContainer.transform, null, null, ButtonSize.Plain, ButtonStyle.Round);
            CloseButton.name = nameof(CloseButton);
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(25, 25);
            CloseButton.Icon = Resources.Load<Sprite>("Images/Common/closeOverlay");
            CloseButton.BackgroundColor = Colors.Clear;
            CloseButton.OnClick.AddListener(() =>
            {
                // Only hides the overlay; the container and the info view stay in place for reuse.
                Hidden = true;
            });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The overlay takes the size of the nearest UIScreen ancestor, so it needs one in its
            // parent chain.
            Size = GetComponentInParent<UIScreen>().Size;
            Layout(0, 0, 0, 0, 0, 0, 0, 0);

            // For example, a 1000x600 screen gives a 700x300 container, centred.
            infoDialogContainer.Size = new Vector2(Width * 0.7f, Height * 0.5f);
            infoDialogContainer.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            CloseButton.Layout(1, 0, 1, 0, 0, 24, margin, 0);

            // Unity's bool conversion makes this false for a null view and for a destroyed one.
            if (infoDialog)
            {
                // A 700x300 container with a margin of 30 gives a 640x240 view placed at (30, 30).
                infoDialog.Size = infoDialogContainer.Size - Vector2.one * margin * 2;
                infoDialog.Position = Vector2.one * margin;
                infoDialog.SetFontSize(20);
                // Turning off raycast targeting on the view keeps it from capturing pointer hits.
                infoDialog.RaycastTarget = false;
                infoDialog.Hidden = false;
            }
        }
    }
}
