/*
 * Extends the career avatar with a small round orange remove button pinned to its corner.
 * ShowRemoveButton toggles the button's visibility, and clicks are forwarded through
 * RemoveButtonClicked. The button and its icon are resized whenever the avatar diameter is
 * recalculated.
 */
using System;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.User
{
    public class AvatarWithControls : AvatarWithCareerView
    {
        const string iconClosePath = "Images/Icons/close-mini";

        public Action RemoveButtonClicked;

        public UIButton RemoveButton;

        static Sprite crossIcon;

        public bool ShowRemoveButton
        {
            get { return !RemoveButton.Hidden; }
            set
            {
                RemoveButton.Hidden = !value;
            }
        }

        protected override void Initialize()
        {
            RemoveButton = ButtonFactory.CreateOrange(transform, null, Resources.Load<Sprite>(iconClosePath),
                ButtonSize.Plain, ButtonStyle.Round);
            // The navigation container recognizes remove buttons by this name.
            RemoveButton.name = "AvatarRemoveButton";
            RemoveButton.OnClick.AddListener(() =>
            {
                RemoveButtonClicked?.Invoke();
            });

            base.Initialize();

            // Moving it to the last sibling after base.Initialize draws it above whatever the base
            // class added.
            RemoveButton.transform.SetAsLastSibling();
        }

        protected override void RecalculateDiameter()
        {
            base.RecalculateDiameter();

            // The button is about 20/51 of the avatar width and the icon a third of the button; a
            // width of 51 gives a 20 button and a 6.66 icon.
            const float buttonSizeIndex = 0.3918f;
            const float iconSizeIndex = 0.333f;

            // 20 from 51
            float size = Width * buttonSizeIndex;
            RemoveButton.Width = size;
            RemoveButton.Height = size;
            size *= iconSizeIndex;
            RemoveButton.Image.Size = new Vector2(size, size);
            // Anchors the button to the avatar's corner.
            RemoveButton.Layout(1, 0, 1, 0, 0, 0, 0, 0);

            // A radius of half the width makes the square button a circle.
            RemoveButton.CornerRadius = Vector4.one * (RemoveButton.Width * 0.5f);
        }
    }
}
