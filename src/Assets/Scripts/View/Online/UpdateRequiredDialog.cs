/*
 * A fixed-size two-button dialog saying an update is required, with a localized title and green
 * update and orange later buttons. It only supplies the size, title and buttons to
 * TwoButtonDialog; no click handlers are added here.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    public class UpdateRequiredDialog : TwoButtonDialog
    {
        /// <summary>
        /// The title takes 70 of the dialog's 142.5 height, at the same width of 368.
        /// </summary>
        private const float TitleHeight = 70;
        
        protected override Vector2 GetDialogSize()
        {
            return new Vector2(368, 142.5f);
        }

        protected override Vector2 GetDialogTitleSize()
        {
            return new Vector2(368, TitleHeight);
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.General.Get("updateButton"), null);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("laterButton"), null);
        }
        
        protected override string GetDialogTitle()
        {
            return I18n.General.Get("updateRequiredDialogTitle");
        }
    }
}
