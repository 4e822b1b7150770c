/*
 * Checks whether there is enough free space before a video download and, if there is not, tells
 * the user: a flash error message, or, when BuildConfig.IsLorvavoApp is set and a dialogs view is
 * given, a FreeSpaceVideoDownloadDialog whose manage button runs dialogAction.
 */
using System;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia;
using PeldaRia.UI.FlashMessage;

namespace Sydenor.UI.Video
{
    public static class VideoManagerExtension
    {
         public static bool CheckFreeSpaceForVideoDownload(this RouteVideoManager videoManager, long videoSize, DialogsView dialogsView = null, Action dialogAction = null)
        {
            var freeSpace = videoManager.GetFreeSpaceForVideoDownload();

            // A free-space value of -1 or lower lets the download proceed, as does free space at
            // least the video size, e.g. 500 free for size 500.
            if (freeSpace <= -1 || freeSpace >= videoSize)
                return true;

            if (!BuildConfig.IsLorvavoApp)
            {
                FlashMessageFactory.CreateError(I18n.Other.Get("videoNotEnoughSpaceErrorMessage"), FlashMessageLocation.Bottom, 6f).Show();
                return false;
            }

            // Without a dialogs view, this build falls back to the same flash message.
            if (dialogsView == null)
            {
                FlashMessageFactory.CreateError(I18n.Other.Get("videoNotEnoughSpaceErrorMessage"), FlashMessageLocation.Bottom, 6f).Show();
            }
            else
            {
                var dialog = dialogsView.ShowDialog<FreeSpaceVideoDownloadDialog>();
                dialog.RightButtonClickAction = dialogAction;
            }

            return false;
        }
    }
}
