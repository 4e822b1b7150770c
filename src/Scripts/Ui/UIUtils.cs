/*
 * Static helpers for UI layout and images: reference screen heights per platform and orientation,
 * and a scale factor derived from them. They also size raw images to cover an area, build textures
 * and sprites from encoded bytes, give the iOS safe-area left inset, and open a URL or, on tvOS,
 * show it in a dialog instead.
 */
using Sydenor.Backend.Settings;
using Sydenor.UI.Dialog;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.UI {
    public static class UIUtils {
        public enum ScreenOrientation { Portrait, Landscape }

        public static float DefaultHeight => ScreenHeight(ScreenOrientation.Landscape);
        public static float PortraitHeight => ScreenHeight(ScreenOrientation.Portrait);

        /// <summary>
        /// Mobile reference heights are 576 for landscape and 667 for portrait; every other
        /// platform uses 768 and 1024.
        /// </summary>
        public static float ScreenHeight(ScreenOrientation orientation) {
            if (UIScreenUtil.Platform() == PlatformType.Mobile) {
                return orientation == ScreenOrientation.Landscape ? 576 : 667;
            }
            return orientation == ScreenOrientation.Landscape ? 768 : 1024;
        }

        public static float GetScale(float globalUIScale) {
            // Example: a desktop screen 1080 pixels high with globalUIScale 1 gives 1080 / 768 =
            // 1.40625.
            return Screen.height / DefaultHeight * globalUIScale;
        }

        public static string GetAvatarUrl(int userId)
            => $"https://cdn.avatars.example/useravatar/{userId}/avatar_mobile.jpg";

        /// <summary>
        /// Scales the image to cover the target while keeping its aspect ratio, letting one side
        /// overflow. Example: a 200x100 texture (ratio 2) in a 100x100 target is wider, so its size
        /// becomes 200x100 and overflows horizontally; a 100x200 texture (ratio 0.5) becomes
        /// 100x200.
        /// </summary>
        public static void SetImageSizeToFill(this UIRawImage image, float targetWidth, float targetHeight) {
            var aspectRatio = (float)image.Texture.width / (float)image.Texture.height;
            var targetAspectRatio = targetWidth / targetHeight;
            if (aspectRatio > targetAspectRatio) {
                image.Size = new Vector2(targetHeight * aspectRatio, targetHeight);
            }
            else {
                image.Size = new Vector2(targetWidth, targetWidth / aspectRatio);
            }
        }

        /// <summary>
        /// Creates a sprite of an encoded image (PNG, JPG), null if the data is no image.
        /// </summary>
        public static Sprite CreateSprite(byte[] data) {
            var texture = CreateTexture(data);
            if (texture == null) {
                return null;
            }
            // The sprite covers the whole texture and has a centered pivot.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Creates a texture of an encoded image (PNG, JPG), null if the data is no image.
        /// </summary>
        public static Texture2D CreateTexture(byte[] data) {
            // The 2x2 size is only a starting size; LoadImage replaces it with the decoded image's
            // dimensions.
            var texture = new Texture2D(2, 2);
            if (!texture.LoadImage(data)) {
                // A failed decode destroys the texture so the unused native object is not left
                // behind.
                Object.Destroy(texture);
                return null;
            }
            return texture;
        }

        /// <summary>
        /// Creates a sliced sprite of a rounded rectangle's border of the given size.
        /// </summary>
        public static Sprite CreateSprite(Vector4 radius, int borderSize) {
            return UIView.CreateRoundedSprite(radius, borderSize);
        }

        public static float GetSafeLeftOffset() {
            // Only iOS mobile builds report a safe-area inset; all other platforms get 0.
            return UIScreenUtil.Platform() == PlatformType.Mobile && BuildConfig.IsIOs
                ? Screen.safeArea.position.x
                : 0;
        }
        
        public static void NavigateUrlOrShowDialog(string url, DialogsView dialogsView)
        {
            // On tvOS, or in the editor set up as tvOS, the URL is quoted inside a localized
            // dialog instead of being opened; without a dialogsView nothing happens at all.
            if (AppConfig.TvOsOrEditorTvOs)
            {
                if (dialogsView == null)
                    return;
                
                var dialog = dialogsView.ShowDialog<EmptyInfoDialog>();
                dialog.TitleText = I18n.Settings.Get("generalMoreInfoDialogTitle");
                dialog.DescriptionText = I18n.Settings.Get("devicesMoreInfoVisitWebDialogText", "\"" + url + "\"");
            }
            else
            {
                Application.OpenURL(url);
            }
        }
    }
}
