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

        public static float ScreenHeight(ScreenOrientation orientation) {
            if (UIScreenUtil.Platform() == PlatformType.Mobile) {
                return orientation == ScreenOrientation.Landscape ? 576 : 667;
            }
            return orientation == ScreenOrientation.Landscape ? 768 : 1024;
        }

        public static float GetScale(float globalUIScale) {
            return Screen.height / DefaultHeight * globalUIScale;
        }

        public static string GetAvatarUrl(int userId)
            => $"https://cdn.avatars.example/useravatar/{userId}/avatar_mobile.jpg";

        public static void SetImageSizeToFill(UIRawImage image, float targetWidth, float targetHeight) {
            var aspectRatio = (float)image.Texture.width / (float)image.Texture.height;
            var targetAspectRatio = targetWidth / targetHeight;
            if (aspectRatio > targetAspectRatio) {
                image.Size = new Vector2(targetHeight * aspectRatio, targetHeight);
            }
            else {
                image.Size = new Vector2(targetWidth, targetWidth / aspectRatio);
            }
        }

        public static float GetSafeLeftOffset() {
            return UIScreenUtil.Platform() == PlatformType.Mobile && BuildConfig.IsIOs
                ? Screen.safeArea.position.x
                : 0;
        }
        
        public static void NavigateUrlOrShowDialog(string url, DialogsView dialogsView)
        {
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
