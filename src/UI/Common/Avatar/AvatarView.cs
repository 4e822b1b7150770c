/*
 * Shows a round avatar picture inside a colored ring. The view's own background color forms the
 * ring, and a masked image child is inset by the border width on every side. The picture starts as
 * a placeholder and falls back to it again whenever a new URL is not yet loaded. When MouseOver is
 * set, pointer enter paints the ring yellow and pointer exit restores the stored border color.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Common.Avatar
{
    public class AvatarView : UIView, IPointerEnterHandler, IPointerExitHandler
    {
        private const string PlaceholderPath = "Images/avatarPlaceholder";
        private const float DefaultAvatarSize = 92;
        private const float DefaultBorderWidth = 4;
        
        private static readonly Color PlaceholderBorderColor = new Color(0.329f, 0.353f, 0.396f);
        private static readonly Color MouseOverBorderColor = Colors.Yellow; 
        
        private UICachedRawImageView avatarImageView;
        private float borderWidth = DefaultBorderWidth;
        /// <summary>
        /// Stored apart from BackgroundColor so pointer exit can restore it after a hover recolor.
        /// </summary>
        private UnityEngine.Color borderColor;

        protected override void Initialize()
        {
            base.Initialize();
            avatarImageView = UIRect.Create<UICachedRawImageView>(transform, "avatarImageView");
            avatarImageView.Texture = Resources.Load<Texture>(PlaceholderPath);
            avatarImageView.MaskChildren = true;
            BorderColor = PlaceholderBorderColor;
            Size = new UnityEngine.Vector2(DefaultAvatarSize, DefaultAvatarSize);
        }

        public string Url
        {
            set
            {
                avatarImageView.Url = value;
                if (!avatarImageView.IsLoaded)
                {
                    // Until the new image loads, the placeholder stays visible instead of the
                    // previous avatar.
                    avatarImageView.Texture = Resources.Load<Texture>(PlaceholderPath);    
                }
            }
            get => avatarImageView.Url;
        }

        public float BorderWidth
        {
            get
            {
                return borderWidth;
            }
            set
            {
                borderWidth = value;
                // Requests a relayout, as the inner image size depends on the border width.
                NeedsLayoutChildren = true;
            }
        }

        public UnityEngine.Color BorderColor
        {
            get
            {
                return borderColor;
            }
            set
            {
                borderColor = value;
                // The background behind the inset image is what appears as the ring.
                BackgroundColor = borderColor;
            }
        }

        public bool MouseOver { get; set; }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // With the default 92 size and 4 border, the image is 84 × 84, leaving a 4-pixel ring
            // on each side.
            avatarImageView.Width = Width - 2* BorderWidth;
            avatarImageView.Height = Height - 2* BorderWidth;

            avatarImageView.Center = Size/2;
            // The very large radius makes both the image and the ring as round as their size
            // allows.
            avatarImageView.SetCornerRadius(float.MaxValue);
            SetCornerRadius(float.MaxValue);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if(MouseOver)
                BackgroundColor = MouseOverBorderColor;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Restores the border color on every exit, whether or not MouseOver was set.
            BackgroundColor = borderColor;
        }
    }
}
