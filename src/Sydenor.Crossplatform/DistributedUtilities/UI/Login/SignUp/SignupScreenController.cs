/*
 * Drives the sign-up flow for a SignupScreenBase on the same object. It gathers the three field
 * values, validates them and pushes the results back to the screen, then starts the backend
 * sign-in. On success it logs the user in and opens the edit-profile screen. Services come from
 * the IoC container in Awake, while the screen and validator exist only after Start.
 */
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Analytics.GoogleAnalytic;
using Sydenor.Backend.Login;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Sydenor.UI.Login.SignUp
{
    public class SignupScreenController : BaseScreenController
    {
        #region Fields
        /// <summary>
        /// This is false unless Initialize(true) is called, and it decides whether the refresh
        /// token is kept at login.
        /// </summary>
        private bool rememberMe;

        private ILoginManager loginManager;
        private SignupScreenBase screen;

        private GoogleAnalytics googleAnalytics;
        #endregion

        public SignupInputValidator SignupInputValidator { get; private set; }

        #region Unity methods
        protected override void Awake()
        {
            base.Awake();

            loginManager = IoC.Get<ILoginManager>();
            googleAnalytics = IoC.Get<GoogleAnalytics>();
        }

        protected override void Start()
        {
            base.Start();

            screen = GetScreen<SignupScreenBase>();
            // The validator gets the GetPassword method itself, so it reads the field's current
            // text whenever it runs rather than a value captured here.
            SignupInputValidator = new SignupInputValidator(screen.GetPassword);
        }
        #endregion

        #region Public methods
        public void Initialize(bool rememberMe)
        {
            this.rememberMe = rememberMe;
        }

        public bool ValidateInputData()
        {
            string email = screen.GetEmail();
            string password = screen.GetPassword();
            string confirmPassword = screen.GetConfirmedPassword();

            // These keys must match the ones OnValidation asks the validator for, or the errors
            // will not reach the fields.
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                {"email",email},
                {"password",password},
                {"confirmPassword",confirmPassword}
            };
            bool validationResult = SignupInputValidator.ValidateAll(properties);

            screen.OnValidation(SignupInputValidator);
            return validationResult;
        }

        public Task<PostUserData> SignIn()
        {
            // Default Guid text is 36 characters long, so the first 24 run through the fourth
            // hyphen: 8+1+4+1+4+1+4+1 = 24 characters, ending in '-'.
            string guid = Guid.NewGuid().ToString().Substring(0, 24);
            string email = screen.GetEmail();
            string password = screen.GetPassword();
            Task<PostUserData> task = loginManager.SignInAsync(guid, email, password);
            // This is logged as soon as the request starts, so it is recorded whether or not the
            // sign-in later succeeds.
            googleAnalytics.LogSignup(GaLoginType.Standard);
            return task;
        }

        public void LoginAndShowEditUserProfileScreen(PostUserData data)
        {
            // Without remember-me the refresh token is dropped and null is passed instead.
            string refreshToken = rememberMe ? data.Token.RefreshToken : null;
            loginManager.LoginUser(data.UserData, refreshToken);

            // This local hides the screen field, and the platform-specific profile editor is
            // pushed on top of the current screen.
            EditUserProfileScreenBase screen = UIScreen.CreateScreen<EditUserProfileScreenBase, EditUserProfileScreenDesktop, EditUserProfileScreenMobile, EditUserProfileScreenAppleTV>();
            ScreensController.Push(screen);
        }
        #endregion
    }
}
