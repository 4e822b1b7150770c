/*
 * A two-button dialog that asks for a race password, with a masked input, a green OK button and an
 * orange Cancel button. The typed text goes to SubmitPasswordAction on Enter, which also hides the
 * dialog, or on OK. Escape acts the same as clicking Cancel.
 */
using System;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Dashboard.Event
{
    public class RacePasswordDialog : TwoButtonDialog
    {
        public Action<string> SubmitPasswordAction { get; set; }

        public UIInputField PasswordInput { get; private set; }
        
        protected override void Initialize()
        {
            base.Initialize();
            Height = 145;
            
            PasswordInput = InputFieldFactory.Create(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            PasswordInput.Width = 306;
            PasswordInput.InputFieldComponent.inputType = InputField.InputType.Password;
            // Enter submits whatever argument the event passes and then hides the dialog. The OK
            // listener added below submits but does not call Hide.
            PasswordInput.OnEnterPressed.AddListener(_ =>
            {
                SubmitPasswordAction?.Invoke(PasswordInput.Text);
                Hide();
            });
            
            MainButton.OnClick.AddListener(() => SubmitPasswordAction?.Invoke(PasswordInput.Text));
    
            // Focuses the field when the dialog is built, so the user can type right away.
            PasswordInput.InputFieldComponent.Select();
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            PasswordInput.Layout(.5f, .5f, 0.5f, 0.5f, 0, 0, 0, 29);
    
            // OK and Cancel are both anchored to the bottom edge with 10-unit offsets.
            MainButton.Layout(.5f, 1, 1, 1, 0, 0, 10, 10);
            RightButton.Layout(.5f, 1, 0, 1, 10, 0, 0, 10);
        }
        
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, "OK", null);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, "Cancel", null);
        }
        
        protected override string GetDialogTitle()
        {
            return "Password required for this race";
        }

        public override void OnEscape()
        {
            // Escape reuses every listener registered on the Cancel button.
            RightButton.OnClick.Invoke();
        }
    }
}
