/*
 * Shows a two-button dialog asking for a race password, with a masked input field, OK and Cancel.
 * The entered text reaches SubmitPasswordAction in two ways: pressing Enter, which also hides the
 * dialog, or clicking OK. Escape acts like clicking Cancel.
 */
using System;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Dialog;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.OnlineRace
{
    public class RacePasswordDialog : TwoButtonDialog
    {
        public Action<string> SubmitPasswordAction { get; set; }
        public UIInputField PasswordInput { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            // A fixed height of 145 fits the title, the input and the button row.
            Height = 145;

            PasswordInput = InputFieldFactory.Create(transform);
            PasswordInput.Width = 306;
            // Masks the typed characters.
            PasswordInput.InputFieldComponent.inputType = InputField.InputType.Password;
            PasswordInput.OnEnterPressed.AddListener(_ =>
            {
                SubmitPasswordAction?.Invoke(PasswordInput.Text);
                Hide();
            });
            MainButton.OnClick.AddListener(() => { SubmitPasswordAction?.Invoke(PasswordInput.Text);});
            // Puts keyboard focus in the field when the dialog is built, so the user can type at
            // once.
            PasswordInput.InputFieldComponent.Select();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            PasswordInput.Layout(HorizontalPosition.Center, VerticalPosition.Middle, HorizontalPosition.Center, VerticalPosition.Middle, 0, 0, 0, 29);
            
            // OK sits at the bottom right and Cancel at the bottom left, each 10 units in from the
            // edges.
            MainButton.Layout(HorizontalPosition.Center, VerticalPosition.Bottom, HorizontalPosition.Right, VerticalPosition.Bottom, 0, 0, 10, 10);
            RightButton.Layout(HorizontalPosition.Center, VerticalPosition.Bottom, HorizontalPosition.Left, VerticalPosition.Bottom, 10, 0, 0, 10);
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, "OK", size: ButtonSize.Plain);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, "Cancel", size: ButtonSize.Plain);
        }

        protected override string GetDialogTitle()
        {
            return "Password required for this race";
        }

        public override void OnEscape()
        {
            // Escape runs whatever listeners are attached to the Cancel button, so it behaves
            // exactly like clicking it.
            RightButton.OnClick.Invoke();
        }
    }
}
