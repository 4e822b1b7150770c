/*
 * Prompts for a race password in a two-button dialog with a masked input field. The entered text
 * goes to SubmitPasswordAction when Enter is pressed in the field or the OK button is clicked;
 * Enter also hides the dialog. Escape is routed to the Cancel button, so it follows the same path
 * as clicking Cancel. The input is focused as soon as the dialog is initialized.
 */
using System;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Dialog;
using PeldaRia.UI;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class OnlineRacePasswordDialog : TwoButtonDialog
    {
        public Action<string> SubmitPasswordAction { get; set; }

        public UIInputField PasswordInput { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            Height = 145;

            PasswordInput = InputFieldFactory.Create(transform, InputFieldSize.Plain, UnityEngine.TextAnchor.MiddleLeft);

            PasswordInput.Width = 306;

            // Masks typed characters so the password is not shown.
            PasswordInput.InputFieldComponent.inputType = InputField.InputType.Password;

            PasswordInput.OnEnterPressed.AddListener((bool _) =>
            {
                // The null-conditional call makes submitting with no handler assigned a no-op; the
                // dialog still hides.
                SubmitPasswordAction?.Invoke(PasswordInput.Text);
                Hide();
            });

            MainButton.OnClick.AddListener(() =>
            {
                // Unlike the Enter handler, this does not call Hide.
                SubmitPasswordAction?.Invoke(PasswordInput.Text);
            });

            // Focuses the field so the user can type without clicking it first.
            PasswordInput.InputFieldComponent.Select();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            PasswordInput.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0, 0, 29);

            MainButton.Layout(0.5f, 1f, 1f, 1f, 0, 0, 10, 10);
            RightButton.Layout(0.5f, 1f, 0f, 1f, 10, 0, 0, 10);
        }

        protected override UIButton CreateMainButton(UnityEngine.Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, "OK", null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override UIButton CreateRightButton(UnityEngine.Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, "Cancel", null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override string GetDialogTitle()
        {
            return "Password required for this race";
        }

        public override void OnEscape()
        {
            // Invoking the button's click runs all of its listeners, so Escape behaves exactly
            // like Cancel.
            RightButton.OnClick.Invoke();
        }
    }
}
