/*
 * Drives the login screen. Awake resolves the backend services, and then the screen runs password,
 * remembered-user, Facebook and Apple sign-in. Each of these routes its success through
 * FinishLogin, which records analytics and picks the next screen. Failures show as bottom error
 * flash messages. The LoginWithEmailOnly feature flag is read at Start and read again whenever a
 * FeatureFlagsChangedMessage reports that it flipped. The flag is pushed to the screen and the
 * validator, and it also picks the error text. A pending password-reset message is kept in a field
 * so that the next user action dismisses it.
 */
using Sydenor.Backend.Analytics.GoogleAnalytic;
using Sydenor.Backend.Platform;
using Sydenor.Backend;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Login;
using Sydenor.Backend.Monitoring.Messages;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.UI.Login;
using Sydenor.UI.Login.SignUp;
using Sydenor.UI.WebBrowser;
using PeldaRia.UI.FlashMessage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using LoginScreenExit = Sydenor.Backend.Analytics.LoginScreenAnalytics.LoginScreenExit;

namespace Sydenor.UI.Login {

    /// <summary>
    /// Implements Caliburn.Micro IHandle for two message types: a MonitoringLoginMessage starts a
    /// password login, and a FeatureFlagsChangedMessage can toggle email-only login.
    /// </summary>
    public class LoginScreenController
        : BaseScreenController, Caliburn.Micro.IHandle<MonitoringLoginMessage>,
          Caliburn.Micro.IHandle<FeatureFlagsChangedMessage> {

        private FeatureManager featureManager;
        private ILoginManager loginManager;
        private UserDao userDao;
        private LoginHttpServer loginServer;
        private PlatformMethods platformMethods;
        private AppSettingsManager appSettingsManager;
        private LoginScreenAnalytics screenAnalytics;
        private I18n i18n;
        private string[] supportedLangs;
        private LoginScreenBase screen;
        private GoogleAnalytics googleAnalytics;
        /// <summary>
        /// Holds the password-reset message shown after a failed login, so
        /// DismissResetPasswordFlashMessage can hide it at the start of every later action.
        /// </summary>
        private UIFlashMessage resetPasswordFlashMessage;
        /// <summary>
        /// Mirrors the LoginWithEmailOnly flag and chooses between the email-or-password and the
        /// password-only wording of the credential error.
        /// </summary>
        private bool loginWithEmailOnly;
        
        /// <summary>
        /// Invoked at the start of LoginAsync, before validation; LoginFailed follows on validation
        /// failure and on each caught exception in LoginAsync.
        /// </summary>
        public Action LoginStarted;

        public Action LoginFailed;

        public LoginInputValidator LoginInputValidator;

        // Life cycle ----------------------------------------------------------

        protected override void Awake() {
            base.Awake();
            SetCrashHandlerScreenName("login");
            screenAnalytics = new LoginScreenAnalytics();
            // Services come from the IoC container here, so any code that uses them must run after
            // Awake.
            loginManager = Caliburn.Micro.IoC.Get<ILoginManager>();
            userDao = Caliburn.Micro.IoC.Get<UserDao>();
            platformMethods = Caliburn.Micro.IoC.Get<PlatformMethods>();
            appSettingsManager = Caliburn.Micro.IoC.Get<AppSettingsManager>();
            googleAnalytics = Caliburn.Micro.IoC.Get<GoogleAnalytics>();
            featureManager = Caliburn.Micro.IoC.Get<FeatureManager>();
            i18n = I18n.Instance;
            // Cached once; LanguageChanged indexes this array directly, so an index outside its
            // range throws.
            supportedLangs = i18n.SupportedLangs;
        }

        protected override void Start() {
            base.Start();
            
            // The screen and the validator must both exist before SetLoginWithEmailOnly runs,
            // because it writes to both.
            screen = GetScreen<LoginScreenBase>();
            LoginInputValidator = new LoginInputValidator();
            SetLoginWithEmailOnly(featureManager.GetFlags());
        }

        // MessageHandler ------------------------------------------------------

        public async void Handle(MonitoringLoginMessage message) {
            // Credentials come from the message, and rememberMe is always false on this path.
            await LoginAsync(message.username, message.userPassword, false);
        }

        void Caliburn.Micro.IHandle<FeatureFlagsChangedMessage>.Handle(FeatureFlagsChangedMessage message) {
            // Messages can still arrive after the component is destroyed; this guard keeps them
            // away from a destroyed screen.
            if (IsDestroyed) return;
            // Only a change in whether LoginWithEmailOnly is present triggers an update. For
            // example, an old set {A, LoginWithEmailOnly} and a new set {LoginWithEmailOnly} leave
            // everything untouched.
            if (message.OldSet.Contains(FeatureFlag.LoginWithEmailOnly) != message.NewSet.Contains(FeatureFlag.LoginWithEmailOnly)) {
                SetLoginWithEmailOnly(message.NewSet);
            }
        }

        // Login ---------------------------------------------------------------

        public async Task LoginById(int userId) {
            DismissResetPasswordFlashMessage();
            // Login(userId) reports success as a bool; false keeps the user on this screen and
            // shows an error.
            if (loginManager.Login(userId)) {
                screenAnalytics.ExitType(LoginScreenExit.Remembered);
                // Yields once before FinishLogin, so the screen change runs in a later
                // continuation rather than synchronously inside the caller.
                await Task.Delay(TimeSpan.FromMilliseconds(1));
                FinishLogin(LoginType.Remembered);
            }
            else {
                ShowErrorFlashMessage(I18n.Other.Get("loginError") + ": cannot log in the user.");
            }
        }

        public async Task LoginAsync(string username, string password, bool rememberMe) {
            DismissResetPasswordFlashMessage();
            screenAnalytics.PasswordClick();
            LoginStarted?.Invoke();
            // Field values are keyed by name for LoginInputValidator.ValidateAll.
            var inputValues = new Dictionary<string, string> {
                { "username", username },
                { "password", password }
            };
            
            try {
                // A validation failure shows no flash message here; it only invokes LoginFailed.
                if (!LoginInputValidator.ValidateAll(inputValues)) {
                    LoginFailed?.Invoke();
                    return;
                }

                // Rejections arrive as exceptions whose type picks the message below, and
                // FinishLogin runs only if this call completes.
                await loginManager.LoginByPassword(username, password, rememberMe);
                screenAnalytics.ExitType(LoginScreenExit.Password);
                FinishLogin(LoginType.Credentials);
            }
            catch (OAuth2InvalidClientException) {
                ShowErrorFlashMessage(I18n.Other.Get("loginInvalidAppVersion"));
                LoginFailed?.Invoke();
            }
            catch (OAuth2InvalidGrantException e) {
                // A grant rejected because the password must be reset gets its own message, stored
                // in resetPasswordFlashMessage rather than shown as a generic error.
                if (e.PasswordResetRequired) {
                    // On tvOS, or in the editor emulating it, the message has no action and its
                    // hide button is hidden; DismissResetPasswordFlashMessage removes it on the
                    // next action.
                    if (AppConfig.TvOsOrEditorTvOs) {
                        resetPasswordFlashMessage = FlashMessageFactory.CreateError(
                            I18n.Other.Get("passwordResetRequiredAppleTv"),
                            FlashMessageLocation.Bottom
                        );
                        resetPasswordFlashMessage.HideButton.Hidden = true;
                        resetPasswordFlashMessage.Show();
                    }
                    else {
                        // Elsewhere the message carries a button wired to ForgottenPassword, which
                        // dismisses it and opens the reset page; it is then restyled as an error.
                        resetPasswordFlashMessage = FlashMessageFactory.CreateActionMessage(
                            I18n.Other.Get("passwordResetRequired"), 
                            I18n.Other.Get("passwordResetButtonText"), 
                            ForgottenPassword
                        );
                        resetPasswordFlashMessage.Type = FlashMessageType.Error;
                        FlashMessageFactory.SetStyle(resetPasswordFlashMessage);
                        resetPasswordFlashMessage.Show();
                    }
                }
                else {
                    // Any other rejected grant is reported as bad credentials, worded for
                    // email-only login when that flag is on.
                    ShowErrorFlashMessage(
                        I18n.Other.Get(loginWithEmailOnly 
                            ? "loginInvalidEmailOrPasswordError" : "loginInvalidPasswordError"
                        )
                    );    
                }
                
                LoginFailed?.Invoke();
            }
            catch (Backend.Api.ApiNetworkException e) {
                // Network failures append the exception message to the localized connection error.
                ShowErrorFlashMessage(I18n.General.Get("internetConnectionError") + " ("+e.Message+")");
                LoginFailed?.Invoke();
            }
            catch (BackendException e) {
                ShowErrorFlashMessage(I18n.Other.Get("loginError") + ": " + e.Message);
                LoginFailed?.Invoke();
                return;
            }
        }

        public void LoginWithFacebook(bool rememberMe) {
            DismissResetPasswordFlashMessage();
            // Native Facebook sign-in is preferred, and the browser flow is used only when native
            // sign-in is unsupported; if neither is supported, nothing happens.
            if (LoginManager.IsNativeFacebookLoginSupported) {
                // The waiting screen is hidden explicitly only on failure; on success FinishLogin
                // leaves this screen.
                screen.ShowWaitingScreen();
                loginManager.SignInWithFacebook(data => {
                    if (data == null) {
                        log.Info("Facebook login failed");
                        screen.HideWaitingScreen();
                    }
                    else {
                        // The refresh token is passed on only when rememberMe is set; otherwise
                        // null is passed.
                        var refreshToken = rememberMe ? data.Token.RefreshToken : null;
                        // A signup is logged for new accounts and also for existing accounts whose
                        // account data is not yet set.
                        if (data.NewAccount || !data.UserData.AccountSet) {
                            googleAnalytics.LogSignup(GaLoginType.Facebook);
                        }
                        loginManager.LoginUser(data.UserData, refreshToken);
                        FinishLogin(LoginType.Facebook);
                    }
                });
            }
            else if (LoginManager.IsBrowserFacebookLoginSupported) {
                screenAnalytics.FaceBookClick();
                StartFacebookLoginWithBrowser();
            }
        }

        public void ShowSignUp() {
            DismissResetPasswordFlashMessage();
            SignupScreenBase screen;
            // On Android the desktop slot gets the signup variant without navigation; other
            // platforms get the navigable desktop variant.
            if (PeldaRia.BuildConfig.IsAndroid) {
                screen = PeldaRia.UI.UIScreen.CreateScreen<SignupScreenBase, SignupScreenDesktopNoNavigation, SignupScreenMobile, SignupScreenAppleTV>();
            }
            else {
                screen = PeldaRia.UI.UIScreen.CreateScreen<SignupScreenBase, SignupScreenDesktop, SignupScreenMobile, SignupScreenAppleTV>();
            }
            // Initialize runs before the screen is pushed onto ScreensController.
            screen.Controller.Initialize(true);
            ScreensController.Push(screen);
        }

        public void SignInWithApple(bool rememberMe, Action<SignInWithAppleStatus> callback = null) {
            DismissResetPasswordFlashMessage();
            // Data is non-null on success. Otherwise the status decides the message, and Cancelled
            // shows nothing.
            loginManager.SignInWithApple((status, data) => {
                if (data != null) {
                    var refreshToken = rememberMe ? data.Token.RefreshToken : null;
                    if (data.NewAccount || !data.UserData.AccountSet) {
                        googleAnalytics.LogSignup(GaLoginType.Apple);
                    }
                    loginManager.LoginUser(data.UserData, refreshToken);
                    FinishLogin(LoginType.Apple);
                }
                else {
                    if (status != SignInWithAppleStatus.Cancelled) {
                        if (status == SignInWithAppleStatus.Unsupported) {
                            // Unsupported while IsAppleLoginSupported is true means the platform
                            // allows it but the running system is too old.
                            if (LoginManager.IsAppleLoginSupported) {
                                ShowErrorFlashMessage("Update your system to use Sign in with Apple.");
                            }
                            else {
                                ShowErrorFlashMessage("Sign in with Apple not supported on this platform.");
                            }
                        }
                        else {
                            ShowErrorFlashMessage("Sign in with Apple failed");
                        }
                    }
                }
                // The caller's callback runs for every status, after any login or message.
                callback?.Invoke(status);
            });
        }

        public void ForgottenPassword() {
            DismissResetPasswordFlashMessage();
            // Opens the password-reset page in the system browser.
            Application.OpenURL(Backend.Api.SydenorUris.GetUrlForPasswordReset());
        }
        
        public void LanguageChanged(int index) {
            DismissResetPasswordFlashMessage();
            // The chosen language is applied and saved to app settings, and then the login screen
            // is shown again through UIController.ShowLogin.
            var lang = supportedLangs[index];
            i18n.SetLang(lang);
            appSettingsManager.Save(s => s.Lang = lang);
            ReloadLogin();
        }

        // Intentions & Effects ------------------------------------------------

        private void AbortLoginServer() {
            // Aborts any previous local server and clears the field, so a new browser flow starts
            // with no stale server.
            loginServer?.Abort();
            loginServer = null;
        }

        private void DismissResetPasswordFlashMessage() {
            // Does nothing when no reset message is pending; clearing the field turns repeated
            // calls into no-ops.
            if (resetPasswordFlashMessage == null) return;
            resetPasswordFlashMessage.Hide();
            resetPasswordFlashMessage = null;
        }

        private void FinishLogin(LoginType loginType) {
            // Relies on loginManager already holding the logged-in user; every path here calls
            // this only after its login call succeeded.
            var user = userDao.Load(loginManager.LoggedUserId);

            googleAnalytics.UserProperties = new GaUserProperties(user);
            googleAnalytics.LogLogin(GetGoogleAnalyticsLoginType(loginType));
            // Analytics are sent before navigation; UsersCount reports how many remembered users
            // exist after this login.
            screenAnalytics.UsersCount(loginManager.GetRememberedUsers().Count);
            screenAnalytics.Send();

            var settings = userDao.LoadSettings(loginManager.LoggedUserId);

            // Users with a set account go to sport profile selection if none is chosen, or else to
            // the dashboard, and the Braze web SDK message is published. Other users are pushed to
            // profile editing first.
            if (loginManager.GetLoggedUserAccountSet()) {
                if (settings.SelectedSportProfile == SportProfile.Unselected) {
                    GetComponentInParent<UIController>().ShowSportProfileSelection();
                }
                else {
                    GetComponentInParent<UIController>().ShowDashboard();
                }
                
                Caliburn.Micro.EventAggregatorExtensions.PublishOnUIThread(messenger, new InitBrazeWebSdkMessage(user));
            }
            else {
                var screen = PeldaRia.UI.UIScreen.CreateScreen<EditUserProfileScreenBase, EditUserProfileScreenDesktop, EditUserProfileScreenMobile, EditUserProfileScreenAppleTV>();
                ScreensController.Push(screen);
            }
        }
        
        private static GaLoginType GetGoogleAnalyticsLoginType(LoginType loginType) {
            // Credentials, and any type not listed, map to Standard; for example,
            // LoginType.Credentials from LoginAsync logs GaLoginType.Standard.
            return loginType switch {
                LoginType.Facebook => GaLoginType.Facebook,
                LoginType.Apple => GaLoginType.Apple,
                LoginType.Remembered => GaLoginType.Remembered,
                _ => GaLoginType.Standard
            };
        }

        private void ReloadLogin() {
            GetComponentInParent<UIController>().ShowLogin();
        }

        private void ShowErrorFlashMessage(string text) {
            // Every error here shows at the bottom, with 6f passed as the extra argument.
            FlashMessageFactory.CreateError(text, FlashMessageLocation.Bottom, 6f).Show();
        }

        private async void StartFacebookLoginWithBrowser() {
            // Any earlier server is aborted first, so only one browser flow waits at a time.
            AbortLoginServer();
            loginServer = new LoginHttpServer();
            // A failure to start the server or build the URL shows an error, logs it and ends the
            // flow.
            try {
                loginServer.Start();
                Application.OpenURL(loginManager.GetFacebookLoginUrl(loginServer));
            }
            catch (Exception e) {
                ShowErrorFlashMessage("Cannot start local HTTP server.");
                log.Error(e, "Cannot start local HTTP server.");
                return;
            }

            try {
                // Waits for the browser redirect to reach the local server; an
                // ObjectDisposedException ends the flow quietly without bringing the window
                // forward.
                await loginServer.WaitForRequestAsync();
            }
            catch (ObjectDisposedException) {
                return;
            }
            // Brings the app back in front of the browser before finishing the login.
            platformMethods.BringAppWindowToFront();
            
            var success = false;
            // success gates FinishLogin so that only a completed browser login navigates away;
            // network and backend errors only show messages.
            try {
                await loginManager.LoginByBrowserAsync(loginServer);
                success = true;
            } 
            catch (Backend.Api.ApiNetworkException e) {
                ShowErrorFlashMessage(I18n.General.Get("internetConnectionError") + " ("+e.Message+")");
            }
            catch (BackendException e) {
                ShowErrorFlashMessage(I18n.Other.Get("loginError") + ": " + e.Message);
                return;
            }

            if (success) {
                screenAnalytics.ExitType(LoginScreenExit.Facebook);
                FinishLogin(LoginType.Facebook);
            }
        }
        
        private void SetLoginWithEmailOnly(IEnumerable<FeatureFlag> flags) {
            // Recomputed from the full flag set and pushed to both the screen and the validator,
            // so they agree with the chosen error text.
            loginWithEmailOnly = flags.Any(x => x == FeatureFlag.LoginWithEmailOnly);
            screen.SetLoginWithEmailOnly(loginWithEmailOnly);
            LoginInputValidator.SetLoginWithEmailOnly(loginWithEmailOnly);
        }
    }

}
