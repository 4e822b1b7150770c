/*
 * A modal two-button prompt that asks whether to switch to a given language. It uses a green OK
 * button and an orange No button, both created with a null action.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;

namespace Sydenor.UI.Menu.Settings
{
    public class LanguageChangeTwoButtonDialog : TwoButtonDialog
    {
        private string newLanguage;

        protected override void Initialize()
        {
            base.Initialize();
            
            Modal = true;
        }

        protected override UIButton CreateMainButton(UnityEngine.Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.General.Get("okButton"), null, ButtonSize.Plain);
        }

        protected override UIButton CreateRightButton(UnityEngine.Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("noButton"), null, ButtonSize.Plain);
        }

        protected override string GetDialogTitle()
        {
            return I18n.General.Get("changeLanguagePrompt", newLanguage);
        }

        /// <summary>
        /// The title is regenerated here because GetDialogTitle formats the prompt from
        /// newLanguage. Call this after the dialog is shown, or the title keeps the previous
        /// language.
        /// </summary>
        public void SetLanguage(string language)
        {
            newLanguage = language;
            dialogTitleLabel.Text = GetDialogTitle();
        }
    }
}
