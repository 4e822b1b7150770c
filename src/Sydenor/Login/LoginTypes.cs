/*
 * Login contract: IsLogged and LoggedUserId hold the login state, and users get in by stored id,
 * password, browser, Apple or Facebook. InitAfterLogin, Logout and the remembered-user methods
 * manage the session around that, and SignInWithAppleStatus reports how the Apple flow ended.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Login
{
    public interface ILoginManager
    {
        bool IsLogged { get; }

        int LoggedUserId { get; }

        void LoginLastLoggedUser();

        bool Login(int userId);

        void LoginUser(UserData user, string refreshToken);

        Task LoginByPassword(string username, string password, bool rememberMe);

        string GetFacebookLoginUrl(LoginHttpServer server);

        Task LoginByBrowserAsync(LoginHttpServer server);

        void UpdateAppleAuthManager();

        Task<PostUserData> SignInAsync(string userName, string email, string password);

        /// <summary>
        /// Reports through a callback rather than a Task, passing the status together with the
        /// finish data.
        /// </summary>
        void SignInWithApple(Action<SignInWithAppleStatus, FinishSignInData> callback);

        void SignInWithFacebook(Action<FinishSignInData> callback);

        void InitAfterLogin();

        void Logout();

        IReadOnlyList<UserData> GetRememberedUsers();

        bool GetLoggedUserAccountSet();

        void RemoveRememberMe(int id);
    }

    public enum SignInWithAppleStatus
    {
        Unknown = 0,
        Unsupported = 1,
        Success = 2,
        Cancelled = 3,
        Failed = 4
    }
}
