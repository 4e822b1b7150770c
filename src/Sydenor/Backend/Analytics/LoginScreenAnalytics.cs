/*
 * Records login-screen analytics. Four click methods pass fixed names to the inherited
 * ClickCounter, while UsersCount and ExitType store a value under a fixed key through
 * AddOrOverwrite. The overrides supply the screen name and the inherited recordItems dictionary.
 */
namespace Sydenor.Backend.Analytics
{
    using System.Collections.Generic;

    public class LoginScreenAnalytics : ScreenAnalytics
    {
        /// <summary>
        /// Ways the login screen can be left; ExitType stores the chosen enum value under the
        /// ExitType key.
        /// </summary>
        public enum LoginScreenExit
        {
            Facebook,
            Twitter,
            SignUp,
            Remembered,
            Password,
        }

        public void FaceBookClick()
        {
            this.ClickCounter("FaceBookClick");
        }

        public void TwitterClick()
        {
            this.ClickCounter("TwitterClick");
        }

        public void SignUpClick()
        {
            this.ClickCounter("SignUpClick");
        }

        public void PasswordClick()
        {
            this.ClickCounter("PasswordClick");
        }

        public void UsersCount(int count)
        {
            this.AddOrOverwrite("UsersCount", count);
        }

        public void ExitType(LoginScreenExit exitType)
        {
            this.AddOrOverwrite("ExitType", exitType);
        }

        protected override Dictionary<string, object> GetParameters()
        {
            return this.recordItems;
        }

        protected override string GetScreenName()
        {
            return "LoginScreen";
        }
    }
}
