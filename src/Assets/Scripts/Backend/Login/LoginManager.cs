/*
 * Manages the signed-in user: password and browser OAuth login, restoring a remembered user from
 * an encrypted refresh token, sign-up through the API, Apple or Facebook, and logout. The
 * logged-in state is held in the loggedUser* fields, and a user counts as logged in while the id
 * is above zero. Successful logins end in LoginUser or LoginUserById, which set those fields, give
 * the user id to ApiManager and configure logging and the UserContainer. Refresh tokens are kept
 * encrypted in per-user settings through UserDao, and the id of a remembered user is written to
 * app settings so LoginLastLoggedUser can restore it later. Event-aggregator messages about
 * refresh-token changes and forced logouts keep the stored tokens current.
 */
using AiUnity.Common.Log;
using AiUnity.NLog.Core;
using AppleAuth;
using AppleAuth.Enums;
using AppleAuth.Extensions;
using AppleAuth.Interfaces;
using AppleAuth.Native;
using Backtrace.Unity;
using Caliburn.Micro;
using Facebook.Unity;
using Firebase.Auth;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace Sydenor.Backend.Login
{
    [UsedImplicitly]
    public class LoginManager : ILoginManager,
        IHandle<ApiRefreshTokenChangedMessage>, IHandle<ApiForceLogoutMessage>
    {
        private readonly ApiManager apiManager;
        private readonly AppSettingsManager settingsManager;
        private readonly UserContainer userContainer;
        private readonly IAppleAuthManager appleAuthManager;
        private readonly LoggingManager loggingManager;
        private readonly UserDao userDao;
        private readonly SignInWithAppleDao appleUserDao;

        /// <summary>
        /// Zero means nobody is logged in; IsLogged tests for a value above zero.
        /// </summary>
        private int loggedUserId;
        /// <summary>
        /// True when the current login keeps a refresh token; SaveLoggedUser only writes this
        /// user's id to app settings when it is set.
        /// </summary>
        private bool loggedUserRememberMe;
        private bool loggedUserAccountSet;
        /// <summary>
        /// Stops a second password or browser login from starting while one is running; set by
        /// CheckAndSetLoginInProgress and cleared in the callers' finally blocks.
        /// </summary>
        private bool loginInProgress;

        /// <summary>
        /// The Apple auth manager and its DAO are only created on iPhone, so on other platforms
        /// they stay null; Facebook is only initialised on Android and iPhone. Subscribing to the
        /// messenger is what delivers the two IHandle messages below.
        /// </summary>
        public LoginManager(ApiManager apiManager,
            AppSettingsManager settingsManager, UserContainer userContainer,
            IEventAggregator messenger, LoggingManager loggingManager)
        {
            this.apiManager = apiManager;
            this.settingsManager = settingsManager;
            this.userContainer = userContainer;
            this.loggingManager = loggingManager;

            if (IsAppleLoginSupported)
            {
                IPayloadDeserializer payloadDeserializer = new PayloadDeserializer();
                this.appleAuthManager = new AppleAuthManager(payloadDeserializer);
                this.appleUserDao = new SignInWithAppleDao();
            }

            if (IsNativeFacebookLoginSupported)
            {
                FB.Init();
            }

            userDao = IoC.Get<UserDao>();

            messenger.Subscribe(this);
        }

        public bool IsLogged => loggedUserId > 0;

        public int LoggedUserId => loggedUserId;

        public bool GetLoggedUserAccountSet()
        {
            return loggedUserAccountSet;
        }

        public static bool IsNativeFacebookLoginSupported => Application.platform == RuntimePlatform.Android ||
                                                             Application.platform == RuntimePlatform.IPhonePlayer;

        public static bool IsBrowserFacebookLoginSupported => Application.platform == RuntimePlatform.WindowsPlayer ||
                                                              Application.platform == RuntimePlatform.OSXPlayer;

        public static bool IsAppleLoginSupported => Application.platform == RuntimePlatform.IPhonePlayer;

        /// <summary>
        /// A saved id of zero or less means no remembered user; the result of LoginUserById is
        /// ignored, so a missing token or user record just leaves nobody logged in.
        /// </summary>
        public void LoginLastLoggedUser()
        {
            int userId = settingsManager.Load().LoggedUser;
            if (userId <= 0)
            {
                return;
            }

            LoginUserById(userId);
        }

        /// <summary>
        /// Unlike LoginLastLoggedUser, a successful login here also writes the id back to app
        /// settings; LoginUserById has set remember-me, so the id itself is stored.
        /// </summary>
        public bool Login(int userId)
        {
            if (!LoginUserById(userId))
            {
                return false;
            }

            SaveLoggedUser();
            return true;
        }

        public async Task LoginByPassword(string username, string password, bool rememberMe)
        {
            // The in-progress check throws before the try block, so a rejected second call does
            // not clear the flag of the login that is still running.
            CheckAndSetLoginInProgress();

            try
            {
                await DoLoginByPassword(username, password, rememberMe);
            }
            finally
            {
                loginInProgress = false;
            }
        }

        /// <summary>
        /// The state passed in here is later compared with the state in the redirect response in
        /// DoLoginByBrowserAsync.
        /// </summary>
        public string GetFacebookLoginUrl(LoginHttpServer server)
        {
            return SydenorUris.GetUrlForFacebookLogin(apiManager.Config, server.RedirectUri, server.State);
        }

        public async Task LoginByBrowserAsync(LoginHttpServer server)
        {
            CheckAndSetLoginInProgress();

            try
            {
                await DoLoginByBrowserAsync(server);
            }
            finally
            {
                loginInProgress = false;
            }
        }

        public void UpdateAppleAuthManager()
        {
            // Does nothing on platforms where the Apple auth manager was never created.
            appleAuthManager?.Update();
        }


        /// <summary>
        /// Creates an account and stores the returned token in the OAuth client, but does not mark
        /// any user as logged in. A failure is logged at Warn and rethrown to the caller.
        /// </summary>
        public async Task<PostUserData> SignInAsync(string userName, string email, string password)
        {
            try
            {
                var r = await new ApiOperationSignIn(userName, email, password).SendRawAsync(true);
                log.Info("Sign in success");
                apiManager.GetOAuthClient().Token = r.Token;
                return r;
            }
            catch (Exception e)
            {
                log.Warn("Sign in fail: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// The outcome is reported only through the callback: Unsupported, Success with the backend
        /// data, Cancelled, or Failed with null. Email and full name are requested.
        /// </summary>
        public void SignInWithApple(Action<SignInWithAppleStatus, FinishSignInData> callback)
        {
            if (!AppleAuthManager.IsCurrentPlatformSupported)
            {
                log.Warn("Sign in with Apple not supported");
                callback(SignInWithAppleStatus.Unsupported, null);
                return;
            }

            var loginArgs = new AppleAuthLoginArgs(
                LoginOptions.IncludeEmail | LoginOptions.IncludeFullName);

            this.appleAuthManager.LoginWithAppleId(
                loginArgs,
                async (ICredential credential) =>
                {
                    // SetupAppleData only logs the received credential details.
                    SetupAppleData(credential.User, credential);
                    var d = await FinishSignInWithApple(credential);
                    if (d != null)
                    {
                        log.Info("Finish sign in with Apple success");
                        apiManager.GetOAuthClient().Token = d.Token;
                        // After a successful sign-in, the locally saved name record for this Apple
                        // user is removed.
                        appleUserDao.Delete(credential.User);
                        callback(SignInWithAppleStatus.Success, d);
                    }
                    else
                    {
                        log.Error("Finish sign in with Apple fail");
                        callback(SignInWithAppleStatus.Failed, null);
                    }
                },
                (IAppleError error) =>
                {
                    // A cancel is told apart from other errors by the Canceled code and is logged
                    // at Info instead of Error.
                    if (error.Code == (int)AuthorizationErrorCode.Canceled)
                    {
                        log.Info("Sign in with Apple cancelled");
                        callback(SignInWithAppleStatus.Cancelled, null);
                    }
                    else
                    {
                        log.Error("Sign in with Apple fail " + error.LocalizedDescription);
                        callback(SignInWithAppleStatus.Failed, null);
                    }
                }
            );
        }

        /// <summary>
        /// Any existing Facebook session is logged out first. The callback gets null on cancel or
        /// error; otherwise it gets whatever the backend returned, and the token is stored only
        /// when that is not null.
        /// </summary>
        public void SignInWithFacebook(Action<FinishSignInData> callback)
        {
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
            }

            var permissions = new List<string>() { "public_profile", "email" };
            FB.LogInWithReadPermissions(permissions, async result =>
            {
                if (result.Cancelled)
                {
                    log.Info("Facebook login cancelled");
                    callback(null);
                }
                else if (!string.IsNullOrEmpty(result.Error))
                {
                    log.Error("Facebook login error: " + result.Error);
                    callback(null);
                }
                else
                {
                    // The Facebook access token from the result dictionary is exchanged with the
                    // backend through the finish-social operation.
                    var d = await new ApiOperationFinishSocial("Facebook", (string)result.ResultDictionary["access_token"]).SendRawAsync(false);
                    if (d != null)
                    {
                        apiManager.GetOAuthClient().Token = d.Token;
                    }
                    callback(d);
                }
            });
        }

        /// <summary>
        /// A missing or non-Apple-ID credential yields a completed task with null data. When Apple
        /// supplies a full name, it is saved locally under the Apple user id. When it does not, a
        /// name saved earlier is reused, so a later attempt after a failed one can still send the
        /// name. SignInWithApple deletes the record on success.
        /// </summary>
        private Task<FinishSignInData> FinishSignInWithApple(ICredential credential)
        {
            if (credential == null)
            {
                return Task.FromResult<FinishSignInData>(null);
            }

            IAppleIDCredential appleCredential = credential as IAppleIDCredential;
            if (appleCredential == null)
            {
                return Task.FromResult<FinishSignInData>(null);
            }

            // The authorization code and identity token arrive as byte arrays and are decoded as
            // UTF-8 strings for the API call.
            string token = Encoding.UTF8.GetString(appleCredential.AuthorizationCode);
            string identity = Encoding.UTF8.GetString(appleCredential.IdentityToken);

            var op = new ApiOperationFinishSignIn("Apple", token, identity);
            if (appleCredential.FullName != null)
            {
                string firstName = appleCredential.FullName.GivenName;
                string lastName = appleCredential.FullName.FamilyName;
                op.FirstName = firstName;
                op.LastName = lastName;

                var info = new SignInWithAppleInfo()
                {
                    UserId = credential.User,
                    FirstName = firstName,
                    LastName = lastName,
                    Email = appleCredential.Email
                };
                appleUserDao.Save(info);
                log.Info("Saved apple user info for: " + info.FirstName + " " + info.LastName);
            }
            else
            {
                var info = appleUserDao.Load(credential.User);
                if (info != null)
                {
                    log.Info("Apple user info loaded for: " + info.FirstName + " " + info.LastName);
                    op.FirstName = info.FirstName;
                    op.LastName = info.LastName;
                }
            }

            return op.SendRawAsync(false);
        }


        /// <summary>
        /// Throws if a login is already running; otherwise sets the flag, which the caller must
        /// clear in a finally block.
        /// </summary>
        private void CheckAndSetLoginInProgress()
        {
            if (loginInProgress)
            {
                throw new InvalidOperationException("Login already running");
            }

            loginInProgress = true;
        }

        private async Task DoLoginByPassword(string username, string password, bool rememberMe)
        {
            // Gets a token with the password grant, then loads the user with that token.
            OAuth2Token token = await new ApiGetTokenPassword(username, password).SendAsync();
            await LoginUserByToken(token, rememberMe);
        }

        private async Task DoLoginByBrowserAsync(LoginHttpServer server)
        {
            // Checks run in order: a response must exist, its state must match the state this
            // server sent, and GetError must return null, which happens only when a code is
            // present.
            LoginResponse response = server.Response;

            if (response == null)
            {
                throw new BackendException("No response query.");
            }

            if (response.State != server.State)
            {
                throw new BackendException("State mismatch.");
            }

            string error = response.GetError();
            if (error != null)
            {
                throw new BackendException(error);
            }

            OAuth2Token token = null;

            // The two OAuth errors are logged and turned into BackendException with the original
            // message; any other exception passes through unchanged.
            try
            {
                token = await new ApiGetTokenAuthorizationCode(server.RedirectUri, response.Code).SendAsync();
            }
            catch (OAuth2InvalidClientException e)
            {
                log.Warn("API: failed to get OAuth token - not supported client: " + e.Message);
                throw new BackendException("Failed to get OAuth token - not supported client: " + e.Message);
            }
            catch (OAuth2InvalidGrantException e)
            {
                log.Warn("API: failed to get OAuth token by authorization code: " + e.Message);
                throw new BackendException("Failed to get OAuth token by authorization code: " + e.Message);
            }

            // The remember-me choice comes from the redirect response, not from an argument.
            await LoginUserByToken(token, response.RememberMe);
        }

        public void InitAfterLogin()
        {
            userContainer.Init();
        }

        /// <summary>
        /// The fields are cleared before SaveLoggedUser, so it writes 0 and nobody is restored on
        /// the next start. User services are logged out before they are removed, and then the API
        /// session and the logging user are cleared.
        /// </summary>
        public void Logout()
        {
            loggedUserId = 0;
            loggedUserRememberMe = false;
            userContainer.LogoutAll();
            userContainer.RemoveAll();
            apiManager.Logout();
            SaveLoggedUser();
            loggingManager.SetUser(null, null);
        }

        /// <summary>
        /// Keeps only stored users that have a non-empty refresh token; users whose settings are
        /// flagged as access tokens are dropped too, because GetRememberMe returns null for them.
        /// </summary>
        public IReadOnlyList<UserData> GetRememberedUsers()
        {
            List<UserData> result = userDao.GetAll();
            result.RemoveAll(u => string.IsNullOrEmpty(GetRememberMe(u.Id)));
            return result.AsReadOnly();
        }

        /// <summary>
        /// Saves a null refresh token for the user, the same call LoginUser makes when remember-me
        /// is off.
        /// </summary>
        public void RemoveRememberMe(int id)
        {
            SaveRememberMe(id, null);
        }

        /// <summary>
        /// For the logged-in user the new token is written through the user manager's settings, and
        /// only if they already have remember-me; the method then returns, so a user who opted out
        /// gets no token stored. For any other user, or when no IUserManager is registered, the
        /// token is saved directly.
        /// </summary>
        void IHandle<ApiRefreshTokenChangedMessage>.Handle(ApiRefreshTokenChangedMessage m)
        {
            bool isLoggedUser = false;
            userContainer.Get<IUserManager>()?.SaveIf((UserSettingsData s) =>
            {
                isLoggedUser = s.Id == m.UserId;
                if (!isLoggedUser || string.IsNullOrEmpty(s.RememberMe))
                {
                    return false;
                }
                s.RememberMe = EncryptRememberMe(m.RefreshToken);
                return true;
            });

            if (isLoggedUser)
            {
                return;
            }

            SaveRememberMe(m.UserId, m.RefreshToken);
        }

        /// <summary>
        /// Only the stored token is removed; the in-memory login state is left as it is.
        /// </summary>
        void IHandle<ApiForceLogoutMessage>.Handle(ApiForceLogoutMessage message)
        {
            RemoveRememberMe(message.UserId);
        }

        /// <summary>
        /// Stores the user record, sets the login fields from it and gives the id to ApiManager. It
        /// then stores the token (null when it is not remembered), writes the logged-user id and
        /// configures the user with freshUser set to true.
        /// </summary>
        public void LoginUser(UserData user, string refreshToken)
        {
            userDao.Save(user);
            loggedUserId = user.Id;
            loggedUserRememberMe = refreshToken != null;
            loggedUserAccountSet = user.AccountSet;

            apiManager.SetUserId(user.Id);

            SaveRememberMe(user.Id, refreshToken);

            SaveLoggedUser();

            // user configuration
            ConfigureLoggedInUser(user, true);
        }

        /// <summary>
        /// The user is fetched with the new token. If that fails, the API session is logged out so
        /// no half-finished login remains, and the exception is rethrown. The refresh token is
        /// passed on only when rememberMe is true.
        /// </summary>
        private async Task LoginUserByToken(OAuth2Token token, bool rememberMe)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            UserData user = null;
            try
            {
                user = await new ApiOperationGetUser().SendAsync(true);
            }
            catch (Exception)
            {
                this.apiManager.Logout();
                throw;
            }

            LoginUser(user, rememberMe ? token.RefreshToken : null);
        }

        /// <summary>
        /// Needs both a token that decrypts to a non-empty string and a stored user record; without
        /// either it returns false and changes no state. Nothing is written to app settings here,
        /// so the caller decides whether to do that.
        /// </summary>
        private bool LoginUserById(int userId)
        {
            string refreshToken = DecryptRememberMe(GetRememberMe(userId));
            if (string.IsNullOrEmpty(refreshToken))
            {
                return false;
            }

            UserData user = userDao.Load(userId);
            if (user == null)
            {
                return false;
            }

            apiManager.LoginRemembered(refreshToken, user.Id);
            loggedUserRememberMe = true;
            loggedUserAccountSet = user.AccountSet;
            loggedUserId = userId;
            ConfigureLoggedInUser(user);

            return true;
        }

        /// <summary>
        /// freshUser is true only on the LoginUser path; remembered logins pass false.
        /// </summary>
        private void ConfigureLoggedInUser(UserData user, bool freshUser = false)
        {
            loggingManager.SetUser(user.Username, user.Id.ToString());

            userContainer.Configure(user, freshUser);
        }

        /// <summary>
        /// Returns null when there are no settings or when the stored value is flagged as an access
        /// token, so only refresh tokens count as remembered.
        /// </summary>
        private string GetRememberMe(int userId)
        {
            UserSettingsData settings = userDao.LoadSettings(userId, false);
            if (settings == null)
            {
                return null;
            }
            if (settings.IsAccessToken)
            {
                return null;
            }
            return settings.RememberMe;
        }

        /// <summary>
        /// Clears the access-token flag even when the encrypted value is unchanged. For example, a
        /// stored value equal to the new one but flagged as an access token is rewritten with the
        /// flag off. The settings are saved on every call.
        /// </summary>
        private void SaveRememberMe(int userId, string refreshToken)
        {
            UserSettingsData settings = userDao.LoadSettings(userId);
            string encrypted = EncryptRememberMe(refreshToken);
            if (settings.RememberMe != encrypted || settings.IsAccessToken)
            {
                settings.RememberMe = encrypted;
                settings.IsAccessToken = false;
            }
            userDao.SaveSettings(settings);
        }

        private void SaveLoggedUser()
        {
            // Example: user 42 with remember-me gives 42, and without it gives 0, so
            // LoginLastLoggedUser later restores nobody. SaveIf skips the save when the stored
            // value already matches.
            int loggedUserId = loggedUserRememberMe ? this.loggedUserId : 0;
            settingsManager.SaveIf((s) =>
            {
                if (s.LoggedUser == loggedUserId)
                {
                    return false;
                }
                s.LoggedUser = loggedUserId;
                return true;
            });
        }

        private static string EncryptRememberMe(string token)
        {
            return SimpleCryptor.EncryptAscii(token);
        }

        /// <summary>
        /// A decryption failure is logged as an error and returns null, which LoginUserById treats
        /// as no remembered token.
        /// </summary>
        private static string DecryptRememberMe(string token)
        {
            try
            {
                return SimpleCryptor.DecryptAscii(token);
            }
            catch (Exception e)
            {
                log.Error(e, "DecryptRememberMe failed with: " + e.Message);
            }
            return null;
        }

        private static readonly NLogger log = SydenorLogger.GetLogger();

        /// <summary>
        /// Builds a text description of the received credential and logs it at Info, masking the
        /// password; nothing is stored. A null credential is logged as an error instead.
        /// </summary>
        private void SetupAppleData(string appleUserId, ICredential receivedCredential)
        {
            if (receivedCredential == null)
            {
                log.Error("NO CREDENTIALS RECEIVED\nProbably credential status for " +
                          appleUserId + "was Authorized");
                return;
            }

            string msg;
            IAppleIDCredential appleIdCredential = receivedCredential as IAppleIDCredential;
            IPasswordCredential passwordCredential = receivedCredential as IPasswordCredential;

            if (appleIdCredential != null)
            {
                var credentialBuilder = new StringBuilder();
                credentialBuilder.AppendLine("RECEIVED APPLE ID CREDENTIAL.\nYOU CAN LOGIN/CREATE A USER WITH THIS");
                credentialBuilder.AppendLine("<b>Username:</b> " + appleIdCredential.User);
                credentialBuilder.AppendLine("<b>Real user status:</b> " + appleIdCredential.RealUserStatus.ToString());

                if (appleIdCredential.State != null)
                {
                    credentialBuilder.AppendLine("<b>State:</b> " + appleIdCredential.State);
                }

                if (appleIdCredential.IdentityToken != null)
                {
                    credentialBuilder.AppendLine("<b>Identity token:</b> " + appleIdCredential.IdentityToken.Length + " bytes");
                }

                if (appleIdCredential.AuthorizationCode != null)
                {
                    credentialBuilder.AppendLine("<b>Authorization Code:</b> " + appleIdCredential.AuthorizationCode.Length.ToString() + " bytes");
                }

                if (appleIdCredential.AuthorizedScopes != null)
                {
                    credentialBuilder.AppendLine("<b>Authorized Scopes:</b> " + string.Join(", ", appleIdCredential.AuthorizedScopes));
                }

                if (appleIdCredential.Email != null)
                {
                    credentialBuilder.AppendLine();
                    credentialBuilder.AppendLine("<b>EMAIL RECEIVED: YOU WILL ONLY SEE THIS ONCE PER SIGN UP. SEND THIS INFORMATION TO YOUR BACKEND!</b>");
                    credentialBuilder.AppendLine("<b>You can test this again by revoking credentials in Settings</b>");
                    credentialBuilder.AppendLine("<b>Email:</b> " + appleIdCredential.Email);
                }

                if (appleIdCredential.FullName != null)
                {
                    var fullName = appleIdCredential.FullName;
                    credentialBuilder.AppendLine();
                    credentialBuilder.AppendLine("<b>NAME RECEIVED: YOU WILL ONLY SEE THIS ONCE PER SIGN UP. SEND THIS INFORMATION TO YOUR BACKEND!</b>");
                    credentialBuilder.AppendLine("<b>You can test this again by revoking credentials in Settings</b>");
                    credentialBuilder.AppendLine("<b>Name:</b> " + fullName.ToLocalizedString());
                    credentialBuilder.AppendLine("<b>Name (Short):</b> " + fullName.ToLocalizedString(PersonNameFormatterStyle.Short));
                    credentialBuilder.AppendLine("<b>Name (Medium):</b> " + fullName.ToLocalizedString(PersonNameFormatterStyle.Medium));
                    credentialBuilder.AppendLine("<b>Name (Long):</b> " + fullName.ToLocalizedString(PersonNameFormatterStyle.Long));
                    credentialBuilder.AppendLine("<b>Name (Abbreviated):</b> " + fullName.ToLocalizedString(PersonNameFormatterStyle.Abbreviated));

                    if (fullName.PhoneticRepresentation != null)
                    {
                        var phoneticRepresentation = fullName.PhoneticRepresentation;
                        credentialBuilder.AppendLine("<b>Phonetic name:</b> " + phoneticRepresentation.ToLocalizedString());
                        credentialBuilder.AppendLine("<b>Phonetic name (Short):</b> " + phoneticRepresentation.ToLocalizedString(PersonNameFormatterStyle.Short));
                        credentialBuilder.AppendLine("<b>Phonetic name (Medium):</b> " + phoneticRepresentation.ToLocalizedString(PersonNameFormatterStyle.Medium));
                        credentialBuilder.AppendLine("<b>Phonetic name (Long):</b> " + phoneticRepresentation.ToLocalizedString(PersonNameFormatterStyle.Long));
                        credentialBuilder.AppendLine("<b>Phonetic name (Abbreviated):</b> " + phoneticRepresentation.ToLocalizedString(PersonNameFormatterStyle.Abbreviated));
                    }
                }

                msg = credentialBuilder.ToString();
            }
            else if (passwordCredential != null)
            {
                var passwordBuilder = new StringBuilder();
                passwordBuilder.AppendLine("USERNAME/PASSWORD RECEIVED (iCloud?)");
                passwordBuilder.AppendLine("<b>Username:</b> " + passwordCredential.User);
                passwordBuilder.AppendLine("<b>Password:</b> " + (string.IsNullOrEmpty(passwordCredential.Password) ? "none" : "***"));
                msg = passwordBuilder.ToString();
            }
            else
            {
                msg = "Unknown credentials for user " + receivedCredential.User;
            }

            log.Info(msg);
        }
    }
}
