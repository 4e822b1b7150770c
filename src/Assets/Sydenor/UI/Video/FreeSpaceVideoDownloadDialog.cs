/*
 * Modal dialog shown when there is too little free space to download a video, built on the
 * two-button dialog template: it supplies a blue cancel button, an orange manage button, a
 * localized title and a fixed size, and blocks escape.
 */
using PeldaRia.UI;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Video
{
    public class FreeSpaceVideoDownloadDialog : TwoButtonDialog
    {
        private const int TitleHeight = 108;
        private const int DialogHeight = 167;

        protected override void Initialize()
        {
            base.Initialize();
            BlockEscape = true;
            Modal = true;
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            // Buttons are created without a click action; VideoManagerExtension assigns the manage
            // button's action through RightButtonClickAction after showing the dialog.
            return ButtonFactory.CreateBlue(parent, I18n.General.Get("cancelButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("manageButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override string GetDialogTitle()
        {
            return I18n.Other.Get("videoNotEnoughSpaceDialogText");
        }

        protected override Vector2 GetDialogSize()
        {
            return new Vector2(368, DialogHeight);
        }

        protected override Vector2 GetDialogTitleSize()
        {
            // Title width is the dialog width minus 20, e.g. 348 if Width equals the 368 set
            // above.
            return new Vector2(Width - 20, TitleHeight);
        }

    }
}
