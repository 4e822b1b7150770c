/*
 * Builds the shared sign-up form: email, password and confirm-password fields, a terms label, a
 * sign-up button and a login button, which subclasses position in LayoutChildren. Awake attaches a
 * SignupScreenController, which reads the fields through GetEmail, GetPassword and
 * GetConfirmedPassword and reports validation back through OnValidation. A sign-up click validates
 * the input and then awaits the controller's sign-in. It then hands the result back to the
 * controller to log in and open the profile editor, keeping the button disabled while the request
 * runs.
 */
using static Sydenor.I18n;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Login.SignUp
{
    public abstract class SignupScreenBase : BaseSignUpScreen
    {
        /// <summary>
        /// These are created in Initialize and are null before it runs, so layout and validation
        /// depend on Initialize having been called.
        /// </summary>
        protected UIErrorHighlightedInputField emailInput;
        protected UIErrorHighlightedInputField passwordInput;
        protected UIErrorHighlightedInputField confirmPasswordInput;
        protected UILabel alreadySydenorUserLabel;

        protected UILabel tosLabel;
        public UIButton LoginButton { get; private set; }
        public UIButton SignUpButton { get; private set; }
        public SignupScreenController Controller { get; private set; }

        protected override void Awake()
        {
            base.Awake();

            // The controller is added to the same object, and it looks this screen up again
            // through GetScreen in its own Start.
            Controller = this.AddComponent<SignupScreenController>();
        }

        protected override void Update()
        {
            base.Update();

            RemoveErrorIfFocused(emailInput);
            RemoveErrorIfFocused(passwordInput);
            RemoveErrorIfFocused(confirmPasswordInput);
        }

        protected override void Initialize()
        {
            base.Initialize();
            emailInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            emailInput.Height = 48;
            emailInput.PlaceholderText = Other.Get("signupEmailPlaceholder");
            emailInput.KeyboardType = TouchScreenKeyboardType.EmailAddress;
            emailInput.name = "emailInput";
            emailInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;

            passwordInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            passwordInput.Height = 48;
            passwordInput.InputFieldComponent.inputType = InputField.InputType.Password;
            passwordInput.PlaceholderText = Other.Get("signupPasswordPlaceholder");
            passwordInput.name = "passwordInput";
            passwordInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;

            confirmPasswordInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain, TextAnchor.MiddleLeft);
            confirmPasswordInput.Height = 48;
            confirmPasswordInput.InputFieldComponent.inputType = InputField.InputType.Password;
            confirmPasswordInput.PlaceholderText = Other.Get("signupConfirmPasswordPlaceholder");
            confirmPasswordInput.name = "confirmPasswordInput";
            confirmPasswordInput.ErrorLabelLocation = UIErrorHighlightedInputField.ErrorLocation.Bellow;


            alreadySydenorUserLabel = LabelFactory.Create(transform, fontSize: 14);
            alreadySydenorUserLabel.name = "alreadySydenorUserLabel";
            alreadySydenorUserLabel.Text = Other.Get("signupAlreadySydenorUser");
            alreadySydenorUserLabel.Height = 20;


            tosLabel = LabelFactory.Create(transform, fontSize: 14);
            tosLabel.Text = Other.Get("signupPrivacyPolicyLabel");
            tosLabel.Height = 40;

            SignUpButton = ButtonFactory.CreateGreen(transform, Other.Get("loginSignUpButton").ToUpper(), size: ButtonSize.Plain);
            SignUpButton.name = "SignUpButton";
            SignUpButton.Height = 48;
            SignUpButton.OnClick.AddListener(OnSignUpButtonClick);
            LoginButton = ButtonFactory.CreateWithBorder(transform, Other.Get("loginLoginButton").ToUpper(), Colors.Black50, Colors.White, Colors.White, size: ButtonSize.Plain);
            LoginButton.name = "LoginButton";
            LoginButton.Height = 48;
            // The login button only calls Close, so it leaves this screen without submitting
            // anything.
            LoginButton.OnClick.AddListener(Close);
        }

        public void OnValidation(SignupInputValidator validator)
        {
            string errorMessage = validator.GetErrorMessage("email");
            // A null message from the validator means the field passed, so SetError receives false
            // and the error is cleared; any non-null message turns the error on with that text.
            emailInput.SetError(errorMessage != null, errorMessage);
            errorMessage = validator.GetErrorMessage("password");
            passwordInput.SetError(errorMessage != null, errorMessage);
            errorMessage = validator.GetErrorMessage("confirmPassword");
            confirmPasswordInput.SetError(errorMessage != null, errorMessage);
            // The layout is rebuilt because subclasses widen the gap below a field while its error
            // label is active, for example 24 instead of 16 on desktop.
            LayoutChildren();
        }

        public string GetEmail()
        {
            return emailInput.Text;
        }

        public string GetPassword()
        {
            return passwordInput.Text;
        }

        public string GetConfirmedPassword()
        {
            return confirmPasswordInput.Text;
        }

        /// <summary>
        /// Because this is async void, no caller can await it or catch its exceptions, so every
        /// exception is handled inside. A validation failure returns before the button is disabled,
        /// so the button stays clickable.
        /// </summary>
        public async void OnSignUpButtonClick()
        {
            if (!Controller.ValidateInputData())
            {
                return;
            }

            // The button stays disabled for the whole request, so repeated clicks cannot start a
            // second sign-up while the first is still awaited.
            SignUpButton.Interactable = false;
            try
            {
                Backend.User.PostUserData result = await Controller.SignIn();
                // The screen can be destroyed while the request is pending, and using it or the
                // controller afterwards would act on a dead object, so the result is dropped.
                if (IsDestroyed())
                {
                    return;
                }

                Controller.LoginAndShowEditUserProfileScreen(result);
            }
            catch (Backend.Api.ApiErrorException ex)
            {
                // API errors show the message carried in the error payload. C# requires this more
                // specific catch to stay before the general Exception catch.
                FlashMessageFactory.CreateError(ex.Error.Message).Show();
            }
            catch (Exception ex)
            {
                // Any other failure, including one thrown by LoginAndShowEditUserProfileScreen or
                // by the synchronous part of SignIn, is shown with its raw exception message.
                FlashMessageFactory.CreateError(ex.Message).Show();
            }
            finally
            {
                // The button is re-enabled on success and on failure alike, but only while the
                // screen still exists.
                if (!IsDestroyed())
                {
                    SignUpButton.Interactable = true;
                }
            }
        }
    }
}
